namespace Fenravik.Core.Utils;

public static class VersionUtil
{
    /// <summary>
    /// True when latest is a higher version than current; text that is not a version gives false.
    /// </summary>
    public static bool IsGreater(string latest, string current)
    {
        return Version.TryParse(latest, out var l) && Version.TryParse(current, out var c) && l > c;
    }
}
