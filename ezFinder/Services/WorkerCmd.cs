using Shared.IPC;
using System.Diagnostics;
using System.Text.Json;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ezFinder.Services;

/// <summary>
/// Requests to the indexing service on AdminLpc.CmdPipe, one request and one reply per call: a JSON
/// object with the command name in "Cmd" and its arguments, answered by a JSON object.
/// </summary>
public static class WorkerCmd
{
    /// <summary>
    /// Pings until the service answers or totalTimeoutMs has passed, each try waiting up to stepMs
    /// for the pipe; hardCapMs bounds the whole wait, also when a connected service never replies.
    /// </summary>
    public static bool EnsureOnline(int totalTimeoutMs, int hardCapMs, int stepMs)
    {
        var ping = Task.Run(() =>
        {
            var sw = Stopwatch.StartNew();
            do
            {
                if (Request(new { Cmd = "Ping" }, stepMs) != null) return true;
            } while (sw.ElapsedMilliseconds < totalTimeoutMs);
            return false;
        });
        return ping.Wait(hardCapMs) && ping.Result;
    }

    public static bool SetDBPath(string dbPath)
        => Request(new { Cmd = "SetDBPath", Path = dbPath }) is { } r && WorkerManager.GetBool(r, "Ok");

    /// <summary>
    /// All three are false when the service gives no answer.
    /// </summary>
    public static bool TryGetDBHealthCheck(out bool hasDB, out bool shouldRefresh, out bool needMigration, int timeoutMs)
    {
        hasDB = shouldRefresh = needMigration = false;
        if (Request(new { Cmd = "HealthCheck" }, timeoutMs) is not { } r) return false;
        hasDB = WorkerManager.GetBool(r, "HasDB");
        shouldRefresh = WorkerManager.GetBool(r, "ShouldRefresh");
        needMigration = WorkerManager.GetBool(r, "NeedMigration");
        return true;
    }

    /// <summary>
    /// Blocks until the service has indexed every drive; progress comes through WorkerEvent.
    /// </summary>
    public static bool InitAllDrives()
        => Request(new { Cmd = "InitAllDrives" }) is { } r && WorkerManager.GetBool(r, "Ok");

    public static bool CancelInitAllDrives()
        => Request(new { Cmd = "CancelInitAllDrives" }) is { } r && WorkerManager.GetBool(r, "Ok");

    /// <summary>
    /// The shell's icon for the path at size×size, or null where the service has none.
    /// </summary>
    public static ImageSource? RequestFileIcon(string path, int size)
        => Request(new { Cmd = "FileIcon", Path = path, Size = size }) is { } r ? ToImage(r) : null;

    public static List<(string path, ImageSource? img)> RequestFileIconsBatch(List<string> paths, int size)
    {
        var list = new List<(string path, ImageSource? img)>();
        if (Request(new { Cmd = "FileIconsBatch", Paths = paths, Size = size }) is { } r)
            foreach (var icon in r.GetProperty("Icons").EnumerateArray())
                list.Add((WorkerManager.GetString(icon, "Path"), ToImage(icon)));
        return list;
    }

    /// <summary>
    /// The reply, or null when the service could not be reached.
    /// </summary>
    private static JsonElement? Request(object payload, int timeoutMs = 3000)
        => WorkerManager.SendJson(payload, timeoutMs, out var resp) ? JsonSerializer.Deserialize<JsonElement>(resp) : null;

    /// <summary>
    /// "Pixels" holds Width×Height Bgra32 pixels in Base64; a reply without them gives null.
    /// </summary>
    private static ImageSource? ToImage(JsonElement icon)
    {
        int width = WorkerManager.GetInt32(icon, "Width"), height = WorkerManager.GetInt32(icon, "Height");
        if (width <= 0 || height <= 0) return null;
        var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null,
            icon.GetProperty("Pixels").GetBytesFromBase64(), width * 4);
        bitmap.Freeze();
        return bitmap;
    }
}
