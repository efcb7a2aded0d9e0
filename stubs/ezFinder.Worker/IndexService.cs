// Stand-in for ezFinder's elevated indexing service, which reads each NTFS drive's MFT and is not
// part of this repository. It answers WorkerCmd on AdminLpc.CmdPipe, sends WorkerEvent's events on
// AdminLpc.EventPipe, and builds the index by walking the drives of WorkerManager.GetDriveList(),
// or, where there are none, the folders named on its command line.
using Microsoft.Data.Sqlite;
using Shared.IPC;
using System.IO.Pipes;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ezFinder.Worker;

public sealed class IndexService(string[] folders)
{
    static readonly string Schema = new StreamReader(typeof(IndexService).Assembly.GetManifestResourceStream("Schema.sql")!).ReadToEnd();
    static readonly long SchemaVersion = long.Parse(Regex.Match(Schema, @"user_version = (\d+)").Groups[1].Value);
    static readonly string[] Cols = ["id", "parent_ref", "file_name", "file_name_lc", "file_name_len", "initials", "initials_lc",
        "ext", "ext_lc", "is_dir", "is_hidden", "size", "mtime", "drive_letter", "path_hash", "full_path"];
    // Compatibility jamo of the 19 initial consonants, in syllable order.
    const string Choseong = "ㄱㄲㄴㄷㄸㄹㅁㅂㅃㅅㅆㅇㅈㅉㅊㅋㅌㅍㅎ";
    // Hidden and system entries are indexed too; the search leaves them out.
    static readonly EnumerationOptions AllEntries = new() { IgnoreInaccessible = true, AttributesToSkip = 0 };

    readonly List<Stream> _listeners = [];
    string? _dbPath;
    CancellationTokenSource _indexCts = new();

    public static Task Main(string[] args)
    {
        Console.WriteLine($"Serving {AdminLpc.CmdPipe} and {AdminLpc.EventPipe}; Ctrl+C ends.");
        return new IndexService(args).ServeAsync(CancellationToken.None);
    }

    /// <summary>
    /// Serves both pipes until ct is cancelled; each command connection is answered on its own task.
    /// </summary>
    public Task ServeAsync(CancellationToken ct) => Task.WhenAll(
        AcceptAsync(AdminLpc.CmdPipe, PipeDirection.InOut, pipe => Task.Run(() =>
        {
            using (pipe)
                try { FrameIO.WriteFrame(pipe, Handle(JsonSerializer.Deserialize<JsonElement>(FrameIO.ReadFrame(pipe)))); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
        }), ct),
        AcceptAsync(AdminLpc.EventPipe, PipeDirection.Out, pipe => { lock (_listeners) _listeners.Add(pipe); }, ct));

    static async Task AcceptAsync(string name, PipeDirection direction, Action<NamedPipeServerStream> connected, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var pipe = new NamedPipeServerStream(name, direction, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try { await pipe.WaitForConnectionAsync(ct); }
            catch (OperationCanceledException) { pipe.Dispose(); return; }
            connected(pipe);
        }
    }

    string Handle(JsonElement r)
    {
        int size = WorkerManager.GetInt32(r, "Size");
        object reply = WorkerManager.GetString(r, "Cmd") switch
        {
            "Ping" => new { Ok = true },
            "SetDBPath" => SetDBPath(WorkerManager.GetString(r, "Path")),
            "HealthCheck" => HealthCheck(),
            "InitAllDrives" => new { Ok = Build((_indexCts = new()).Token) },
            "CancelInitAllDrives" => Cancel(),
            "FileIcon" => ShellIcon.Get(WorkerManager.GetString(r, "Path"), size),
            "FileIconsBatch" => new { Icons = r.GetProperty("Paths").EnumerateArray().Select(p => ShellIcon.Get(p.GetString()!, size)).ToList() },
            var cmd => throw new NotSupportedException($"Unknown command {cmd}")
        };
        return JsonSerializer.Serialize(reply);
    }

    object SetDBPath(string path)
    {
        _dbPath = path;
        return new { Ok = true };
    }

    object Cancel()
    {
        _indexCts.Cancel();
        return new { Ok = true };
    }

    void Send(object e)
    {
        string json = JsonSerializer.Serialize(e);
        lock (_listeners)
            _listeners.RemoveAll(pipe =>
            {
                try { FrameIO.WriteFrame(pipe, json); return false; }
                catch { pipe.Dispose(); return true; }
            });
    }

    void Progress(int phase, int percent, string drive) => Send(new { Event = "IndexingProgress", Phase = phase, Percent = percent, Drive = drive });

    SqliteConnection Open()
    {
        var con = new SqliteConnection($"Data Source={_dbPath}");
        con.Open();
        return con;
    }

    static object? Run(SqliteConnection con, string sql)
    {
        using var cmd = con.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// From the file itself: it has the index table (HasDB), the index is empty, as a cancelled or
    /// failed first build leaves it (ShouldRefresh), or its schema is older than Schema.sql
    /// (NeedMigration, and the migration starts).
    /// </summary>
    object HealthCheck()
    {
        bool hasDB = false, shouldRefresh = false, needMigration = false;
        if (File.Exists(_dbPath))
        {
            using var con = Open();
            hasDB = (long)Run(con, "SELECT count(*) FROM sqlite_master WHERE name = 'MftRecords'")! > 0;
            needMigration = hasDB && (long)Run(con, "PRAGMA user_version")! < SchemaVersion;
            shouldRefresh = hasDB && !needMigration && (long)Run(con, "SELECT NOT EXISTS (SELECT 1 FROM MftRecords)")! == 1;
        }
        if (needMigration) _ = Task.Run(Migrate);
        return new { HasDB = hasDB, ShouldRefresh = shouldRefresh, NeedMigration = needMigration };
    }

    /// <summary>
    /// Rebuilds the file in the current schema from the drives; MigrationPhase values, 100 at the end.
    /// </summary>
    void Migrate()
    {
        Send(new { Event = "Migration", Phase = 0, Value = 0 });
        bool ok = Build(CancellationToken.None);
        Send(new { Event = "Migration", Phase = ok ? 90 : 100, Value = 100 });
    }

    /// <summary>
    /// Replaces the index with one row per file and folder under each root, in one transaction, so a
    /// cancelled or failed build leaves the index as it was. Progress uses the MftPhase values.
    /// </summary>
    bool Build(CancellationToken ct)
    {
        var roots = WorkerManager.GetDriveList();
        if (roots.Count == 0) roots = [.. folders.Select(f => Path.TrimEndingDirectorySeparator(Path.GetFullPath(f)))];
        try
        {
            using var con = Open();
            if ((long)Run(con, "PRAGMA user_version")! < SchemaVersion)
                Run(con, "DROP TABLE IF EXISTS FtsRecords; DROP TABLE IF EXISTS MftRecords; DROP TABLE IF EXISTS PathCache;" + Schema);
            using var tx = con.BeginTransaction();
            Run(con, "DELETE FROM MftRecords; DELETE FROM PathCache;");
            using var insert = con.CreateCommand();
            insert.CommandText = $"""
                INSERT INTO PathCache(id, full_path) VALUES(@id, @full_path);
                INSERT INTO MftRecords(reference, is_deleted, reason, path_cache_id, {string.Join(", ", Cols[..^1])})
                VALUES(@id, 0, 0, @id, @{string.Join(", @", Cols[..^1])});
                """;
            foreach (var col in Cols) insert.Parameters.Add(new SqliteParameter("@" + col, 0));
            long id = 0;

            void Walk(DirectoryInfo dir, long parentRef, string drive)
            {
                long folderHash = PathHash.Of(dir.FullName);
                foreach (var fi in dir.EnumerateFileSystemInfos("*", AllEntries))
                {
                    ct.ThrowIfCancellationRequested();
                    string name = fi.Name, initials = new(name.Select(c => c is >= '가' and <= '힣' ? Choseong[(c - '가') / 588] : c).ToArray());
                    string ext = fi is FileInfo ? fi.Extension : "";
                    object[] values = [++id, parentRef, name, name.ToLowerInvariant(), name.Length, initials, initials.ToLowerInvariant(),
                        ext, ext.ToLowerInvariant(), fi is DirectoryInfo ? 1 : 0, (int)(fi.Attributes & (FileAttributes.Hidden | FileAttributes.System)),
                        fi is FileInfo file ? file.Length : 0, fi.LastWriteTimeUtc.ToFileTimeUtc(), drive, folderHash, fi.FullName[(drive.Length - 1)..]];
                    for (int i = 0; i < values.Length; i++) insert.Parameters[i].Value = values[i];
                    insert.ExecuteNonQuery();
                    // Links and junctions are indexed but not followed, as they may lead back up the tree.
                    if (fi is DirectoryInfo sub && !fi.Attributes.HasFlag(FileAttributes.ReparsePoint)) Walk(sub, id, drive);
                }
            }

            for (int i = 0; i < roots.Count; i++)
            {
                Progress(0, i * 80 / roots.Count, roots[i]);
                Walk(new DirectoryInfo(roots[i]), 0, Path.GetPathRoot(roots[i])!);
                Progress(3, (i + 1) * 80 / roots.Count, roots[i]);
            }
            Progress(4, 90, "");
            Run(con, "INSERT INTO FtsRecords(FtsRecords) VALUES('rebuild')");
            tx.Commit();
            Progress(10, 100, "");
            Send(new { Event = "IndexingCompleted" });
            return true;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            Progress(100, 100, "");
            Send(new { Event = "IndexingFailed" });
            return false;
        }
    }
}
