namespace Fenravik.Core;

/// <summary>
/// Names shared by the maker's programs. The web site's base address can be set with the
/// FENRAVIK_WEB_URL environment variable.
/// </summary>
public static class EnvConfig
{
    public static string ProgramName => "ezFinder";

    public static string DataRootFolderName => "Fenravik";

    public static string WebBaseUrl => Environment.GetEnvironmentVariable("FENRAVIK_WEB_URL") ?? "https://www.fenravik.com";
}
