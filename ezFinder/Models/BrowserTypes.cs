namespace ezFinder.Models;

/// <summary>
/// Supported browser selection identifiers.
/// </summary>
public static class BrowserTypes
{
    /// <summary>
    /// Lower-case values are stored and compared as plain strings, so changing one breaks settings
    /// that use it.
    /// </summary>
    public const string naver = "naver";
    public const string google = "google";
    public const string youtube = "youtube";
    public const string coupang = "coupang";
}
