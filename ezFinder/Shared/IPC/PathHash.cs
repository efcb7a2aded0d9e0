namespace Shared.IPC;

/// <summary>
/// The hash of a folder path that the service stores in path_hash for every record in that folder
/// and that the search computes from "path:&lt;folder&gt;".
/// </summary>
internal static class PathHash
{
    /// <summary>
    /// 64-bit FNV-1a over the path's UTF-16 code units: the same in every process, unlike
    /// string.GetHashCode. The path is taken exactly as given, so case and separators count.
    /// </summary>
    public static long Of(string folder)
    {
        ulong hash = 14695981039346656037;
        foreach (char c in folder) hash = (hash ^ c) * 1099511628211;
        return (long)hash;
    }
}
