/*
 * Writes events as a JSON-lines log in the per-user data folder. The line is built at call time
 * and appended on a pool thread under one lock.
 */
using System.Text.Json;
using Fenravik.Core.Enums;
using Fenravik.Core.Models.Request.MetaData;
using Fenravik.Core.Utils;

namespace Fenravik.Core.Services;

/// <summary>
/// Appends each event as one JSON line to log.jsonl in the application data folder.
/// </summary>
public static class LogHelper
{
    private static readonly object _lock = new();

    public static string LogPath => Path.Combine(LocalPaths.AppDataFolderPath, "log.jsonl");

    public static Task LoggingAsync(EventTypeEnum eventType, Enum eventName, MetaDataModel? metaData = null)
    {
        // Serializing here, before Task.Run, stamps the UTC time of the call rather than of the
        // write, and captures metaData as it is now.
        var line = JsonSerializer.Serialize(new { Time = DateTime.UtcNow, Type = eventType.ToString(), Name = eventName.ToString(), MetaData = (object?)metaData });
        return Task.Run(() =>
        {
            // The lock keeps concurrent appends from this process from interleaving; writers in
            // other processes are not covered.
            lock (_lock)
            {
                Directory.CreateDirectory(LocalPaths.AppDataFolderPath);
                // Creating the folder on every write lets logging work even if the data folder was
                // never made or was deleted.
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        });
    }
}
