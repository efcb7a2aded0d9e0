namespace Fenravik.Core.Utils;

public static class Urls
{
    public const string TermUrl = "/term/0";
}

public static class UrlUtil
{
    /// <summary>
    /// Joins the path parts to the web site's base address, with an optional query string.
    /// </summary>
    public static string GetFrontPageUrl(string[] paths, string? query = null)
    {
        var url = EnvConfig.WebBaseUrl.TrimEnd('/') + string.Concat(paths);
        return string.IsNullOrEmpty(query) ? url : $"{url}?{query}";
    }
}
