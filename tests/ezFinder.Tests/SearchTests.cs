using ezFinder.DataBase;
using ezFinder.Services;
using ezFinder.Worker;

namespace ezFinder.Tests;

/// <summary>
/// A temporary folder of files with Latin and Korean names, indexed by the service stand-in running
/// in this process, reached through WorkerCmd as App.OnStartup reaches the service.
/// </summary>
public sealed class IndexedFolder : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("ezFinder.Search.").FullName;
    private readonly CancellationTokenSource _stop = new();
    public readonly string Files;
    public readonly bool OnlineWithout, OnlineWith, Built;
    public readonly (bool HasDB, bool ShouldRefresh, bool NeedMigration) HealthBefore, HealthAfter;
    public readonly DbSearchEngine Db;

    public IndexedFolder()
    {
        Files = Path.Combine(_root, "files");
        foreach (var name in new[] { "report_2024.pdf", "my_report.txt", "fy2024.csv", "연말정산.xlsx", "연말결산.docx", ".report_hidden.txt", "docs/notes.md" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Files, name))!);
            File.WriteAllText(Path.Combine(Files, name), name);
        }
        // Hidden by the attribute on Windows and by the leading dot elsewhere.
        File.SetAttributes(Path.Combine(Files, ".report_hidden.txt"), FileAttributes.Hidden);

        OnlineWithout = WorkerCmd.EnsureOnline(totalTimeoutMs: 600, hardCapMs: 5000, stepMs: 250);
        _ = new IndexService([Files]).ServeAsync(_stop.Token);
        OnlineWith = WorkerCmd.EnsureOnline(totalTimeoutMs: 600, hardCapMs: 5000, stepMs: 250);

        string dbPath = Path.Combine(_root, "ezFinder.db");
        WorkerCmd.SetDBPath(dbPath);
        WorkerCmd.TryGetDBHealthCheck(out bool hasDB, out bool shouldRefresh, out bool needMigration, timeoutMs: 1500);
        HealthBefore = (hasDB, shouldRefresh, needMigration);
        Built = WorkerCmd.InitAllDrives();
        WorkerCmd.TryGetDBHealthCheck(out hasDB, out shouldRefresh, out needMigration, timeoutMs: 1500);
        HealthAfter = (hasDB, shouldRefresh, needMigration);
        Db = new DbSearchEngine(dbPath);
    }

    public void Dispose()
    {
        Db.Dispose();
        _stop.Cancel();
        Directory.Delete(_root, true);
    }
}

// The pipes have fixed names, so everything that talks to the service runs in this one collection.
[Collection("Worker")]
public class SearchTests(IndexedFolder fx) : IClassFixture<IndexedFolder>
{
    [Fact]
    public void Service_is_online_only_while_it_runs_and_builds_the_index()
    {
        Assert.False(fx.OnlineWithout);
        Assert.True(fx.OnlineWith);
        Assert.Equal((false, false, false), fx.HealthBefore);
        Assert.True(fx.Built);
        Assert.Equal((true, false, false), fx.HealthAfter);
    }

    /// <summary>
    /// Each text with the mode MainViewModel picks for it; the names found, in ordinal order. The
    /// hidden .report_hidden.txt matches "report", "hidden" and the folder, and is never found.
    /// </summary>
    [Theory]
    [InlineData("report", SearchMode.Auto, false, "my_report.txt|report_2024.pdf")]
    [InlineData("port", SearchMode.Auto, false, "my_report.txt|report_2024.pdf")]
    [InlineData("hidden", SearchMode.Auto, false, "")]
    [InlineData("2024", SearchMode.Auto, false, "fy2024.csv|report_2024.pdf")]
    [InlineData("ㅇㅁ", SearchMode.Initials, false, "연말결산.docx|연말정산.xlsx")]
    [InlineData("연말ㅈ", SearchMode.Mixed, false, "연말정산.xlsx")]
    [InlineData("ㅇㅁ정", SearchMode.Mixed, false, "연말정산.xlsx")]
    [InlineData(".pdf", SearchMode.Extension, true, "report_2024.pdf")]
    [InlineData(".PDF", SearchMode.Extension, true, "")]
    [InlineData(".PDF", SearchMode.Extension, false, "report_2024.pdf")]
    [InlineData("path:", SearchMode.PathHash, true, "docs|fy2024.csv|my_report.txt|report_2024.pdf|연말결산.docx|연말정산.xlsx")]
    [InlineData("path:docs", SearchMode.PathHash, true, "notes.md")]
    public async Task Search_finds_the_matching_visible_files_only(string text, SearchMode mode, bool isCaseSensitive, string expected)
    {
        if (mode == SearchMode.PathHash) text = "path:" + Path.Combine(fx.Files, text[5..]);
        var (rows, hasMore) = await fx.Db.SearchAsync(text, 0, 100, isCaseSensitive, mode, default);
        Assert.Equal(expected, string.Join("|", rows.Select(r => r.FileName).Order(StringComparer.Ordinal)));
        Assert.False(hasMore);
    }

    [Fact]
    public async Task Paging_gives_the_prefix_match_first_then_the_next_page()
    {
        var first = await fx.Db.SearchAsync("report", 0, 1, false, SearchMode.Auto, default);
        var second = await fx.Db.SearchAsync("report", 1, 1, false, SearchMode.Auto, default);
        var top = first.Rows.Single();
        Assert.Equal(("report_2024.pdf", true), (top.FileName, first.HasMore));
        Assert.Equal(("my_report.txt", false), (second.Rows.Single().FileName, second.HasMore));
        // The path the program opens, as MftRecordViewModel.FullPath joins it.
        Assert.Equal(Path.Combine(fx.Files, "report_2024.pdf"), Path.Combine(top.DriveLetter, top.FullPath.TrimStart('\\', '/')));

        // No initials start with ㅁ; both Korean names hold it, and the second page has the second.
        var initials = await fx.Db.SearchAsync("ㅁ", 1, 1, false, SearchMode.Initials, default);
        Assert.Equal(("연말정산.xlsx", false), (initials.Rows.Single().FileName, initials.HasMore));
    }
}
