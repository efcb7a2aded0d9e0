/*
 * Drives the installer's bundle logic through a test engine, resetting the BundleManager singleton
 * and ApplicationManager's progress state by reflection before each detect, so every detect
 * behaves like a fresh launch of the installer. Environment variables point the engine at a
 * per-test temporary folder, whose registration file records which bundle counts as installed, and
 * can make it fail at a named step. Tests then plan and apply, check state, error fields and the
 * collected progress reports, and detect again to see what the run left registered. Tests in one
 * xUnit collection run one after another, which matters here because environment variables and
 * singletons are process-wide.
 */
using System.Reflection;
using Bootstrapper.Enums;
using Bootstrapper.Model;
using Bootstrapper.Service;
using Bootstrapper.Util;
using Fenravik.Core.Services;
using WixToolset.BootstrapperApplicationApi;

namespace ezFinder.Tests;

/// <summary>
/// Installer runs through BundleManager and ApplicationManager, with the engine stand-in as the host and Display.Full
/// without a window, so nothing is dispatched. Each test keeps the engine's registration in its own folder.
/// </summary>
[Collection("Bootstrapper")]
public class BootstrapperTests
{
    /// <summary>
    /// Upgrade code written for the registered bundle; RelatedBundle_GivesStateByVersion shows
    /// detect treats that bundle as related.
    /// </summary>
    private const string UpgradeCode = "{81F6CA66-3BAA-48B1-AED4-5ED81AA54E63}";
    /// <summary>
    /// Id of the registered bundle; Update_ReplacesOlderBundleAndNamesIt looks up its package name
    /// by this id.
    /// </summary>
    private const string OtherBundleId = "{0F0E5C2A-1D2B-4C3D-8E4F-5A6B7C8D9E0F}";

    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own empty folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("Bootstrapper.Tests.").FullName;
    /// <summary>
    /// Every report, in arrival order, from every Detect and PlanAndApply in the test.
    /// </summary>
    private readonly List<ProgressReportModel> _reports = [];
    /// <summary>
    /// Set by Detect; the cancel test hooks its PlanBegin and ApplyBegin events.
    /// </summary>
    private BootstrapperApp _app = null!;

    public BootstrapperTests()
    {
        Environment.SetEnvironmentVariable("BURN_STANDIN_DIR", _dir);
        // Cleared because environment variables outlive a test, and an EngineFailure_IsReported
        // case may have set it.
        Environment.SetEnvironmentVariable("BURN_STANDIN_FAIL", null);
    }

    /// <summary>
    /// One installer run up to the end of detect: the BundleManager is made anew, as a new start of the installer
    /// makes it, and progress goes to _reports from zero.
    /// </summary>
    private BundleManager Detect(string commandLine = "")
    {
        // Clearing the static lets InitInstance build a new manager, so nothing from an earlier
        // Detect in the same test carries over.
        typeof(BundleManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        var manager = ApplicationManager.Instance;
        SetUiShown(false);
        // ApplicationManager.Instance lives for the whole process, so its progress counters are
        // zeroed here rather than by rebuilding it.
        foreach (var field in new[] { "_progressStages", "_cacheProgress", "_executeProgress" })
            typeof(ApplicationManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(manager, 0);
        typeof(ApplicationManager).GetProperty(nameof(manager.ProgressReporter))!.SetValue(manager, new Reporter(_reports));

        _app = new BootstrapperApp();
        var engine = new Engine(_app);
        // Splitting drops empty entries, so "" gives no arguments and "/include /lang" gives
        // exactly two.
        BundleManager.InitInstance(_app, engine, new BootstrapperCommand(commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        engine.Detect();
        return BundleManager.Instance;
    }

    private static void SetUiShown(bool shown) =>
        typeof(ApplicationManager).GetProperty(nameof(ApplicationManager.IsUiShown))!.SetValue(ApplicationManager.Instance, shown);

    /// <summary>
    /// Overwrites the file with a single line: id, upgrade code, version, then False.
    /// </summary>
    private void RegisterOtherBundle(string version) =>
        File.WriteAllText(Path.Combine(_dir, "registration.txt"), $"{OtherBundleId} {UpgradeCode} {version} False\n");

    [Fact]
    public void CleanMachine_InstallsThenUninstalls()
    {
        var bundle = Detect();
        Assert.Equal(BundleStateEnum.NotInstalled, bundle.RelatedBundleStatus);
        Assert.Equal(BaStateEnum.Waiting, bundle.BaStatus);

        bundle.PlanAndApply(LaunchAction.Install);
        Assert.Equal(BaStateEnum.Applied, bundle.BaStatus);
        Assert.Equal(0, bundle.PhaseResult);
        // Two phases: the cache share, then the execute share, each half of the bar.
        Assert.Equal([0, 0, 0, 50, 50, 50, 100, 100], _reports.Select(r => r.Progress));
        // The first three reports come before any cache progress; the fourth names the package
        // being retrieved.
        Assert.Equal(["Detected Package", "Planning install", "Applying changes", "Retrieving", "Verifying"], _reports.Take(5).Select(r => r.Message));
        Assert.Equal("ezFinder", _reports[3].PackageName);

        // The registration file in _dir survives the reset, so this detect sees the bundle just
        // installed.
        bundle = Detect();
        Assert.Equal(BundleStateEnum.Current, bundle.RelatedBundleStatus);
        Assert.Equal("1.0.0", bundle.RelatedBundleVersion);

        bundle.PlanAndApply(LaunchAction.Uninstall);
        Assert.Equal(BaStateEnum.Applied, bundle.BaStatus);
        Assert.Equal(BundleStateEnum.NotInstalled, Detect().RelatedBundleStatus);
    }

    /// <summary>
    /// Versions below, equal to and above the 1.0.0 that an install registers.
    /// </summary>
    [Theory]
    [InlineData("0.9.0", BundleStateEnum.OlderInstalled)]
    [InlineData("1.0.0", BundleStateEnum.Current)]
    [InlineData("1.2.0", BundleStateEnum.NewerInstalled)]
    public void RelatedBundle_GivesStateByVersion(string version, BundleStateEnum expected)
    {
        RegisterOtherBundle(version);

        var bundle = Detect();

        Assert.Equal(expected, bundle.RelatedBundleStatus);
        Assert.Equal(version, bundle.RelatedBundleVersion);
    }

    [Fact]
    public void Update_ReplacesOlderBundleAndNamesIt()
    {
        // With an older bundle registered, the install replaces it and shows it as the product
        // name plus "v" and its version.
        RegisterOtherBundle("0.9.0");
        var bundle = Detect();

        bundle.PlanAndApply(LaunchAction.Install);

        Assert.Equal(BaStateEnum.Applied, bundle.BaStatus);
        Assert.Equal("ezFinder v0.9.0", bundle.GetPackageName(OtherBundleId));
        Assert.Contains(_reports, r => r.PackageName == "ezFinder v0.9.0");
        Assert.Equal(BundleStateEnum.Current, Detect().RelatedBundleStatus);
    }

    [Theory]
    [InlineData("detect:0x80070005", BaStateEnum.Detecting, BaErrorTypeEnum.None, "Detect failed - ")]
    [InlineData("plan:0x80070643", BaStateEnum.Failed, BaErrorTypeEnum.None, "Plan failed - ")]
    [InlineData("acquire:0x80072EE7", BaStateEnum.Failed, BaErrorTypeEnum.NotConnectedInternet, "")]
    public void EngineFailure_IsReported(string failure, BaStateEnum status, BaErrorTypeEnum errorType, string message)
    {
        Environment.SetEnvironmentVariable("BURN_STANDIN_FAIL", failure);

        var bundle = Detect();
        // A failed detect leaves the status at Detecting, so only the other cases go on to plan
        // and apply.
        if (bundle.BaStatus == BaStateEnum.Waiting)
            bundle.PlanAndApply(LaunchAction.Install);

        Assert.Equal(status, bundle.BaStatus);
        Assert.Equal(errorType, bundle.ErrorType);
        // An empty expected prefix passes for any message, so the acquire case checks only the
        // status and error type.
        Assert.StartsWith(message, bundle.ErrorMessage);
        // A failure at any step leaves nothing registered.
        Assert.False(File.Exists(Path.Combine(_dir, "registration.txt")));
    }

    /// <summary>
    /// A cancel asked for while the engine plans or applies; with the window shown, the window hears of the end
    /// once, through PlanPhaseFailed or ApplyPhaseComplete.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Cancel_GivesCancelledEndsTheRunAndInstallsNothing(bool duringPlan)
    {
        var bundle = Detect();
        // Set after Detect, because Detect sets it back to false.
        SetUiShown(true);
        int ends = 0;
        bundle.PlanPhaseFailed += (sender, e) => ends++;
        bundle.ApplyPhaseComplete += (sender, e) => ends++;
        if (duringPlan)
            _app.PlanBegin += (sender, e) => bundle.CancelRequested = true;
        else
            _app.ApplyBegin += (sender, e) => bundle.CancelRequested = true;

        bundle.PlanAndApply(LaunchAction.Install);

        Assert.Equal(1, ends);
        Assert.Equal(BaStateEnum.Cancelled, bundle.BaStatus);
        Assert.Equal(1223, ErrorHelper.HResultToWin32(bundle.PhaseResult)); // ERROR_CANCELLED, the exit code
        // The cancelled run registered nothing, so a fresh detect finds no bundle.
        Assert.Equal(BundleStateEnum.NotInstalled, Detect().RelatedBundleStatus);
    }

    [Theory]
    [InlineData("/lang ko-KR", "ko-KR")]
    [InlineData("/include /lang", null)]
    public void LangSwitch_GivesLanguageCode(string commandLine, string? expected)
    {
        Assert.Equal(expected, Detect(commandLine).LanguageCode);
    }

    [Fact]
    public void InstallerMutex_StaysHeldWhenItsHelperIsDropped()
    {
        // A GUID in the name keeps this mutex apart from any other run's.
        var name = $"{MutexHelper.Installer}.{Guid.NewGuid():N}";
        // Dropped as ApplicationManager drops it. A live owning thread would also keep the mutex here, so that thread ends.
        var first = new Thread(() => Assert.True(new MutexHelper(name).IsOwner));
        first.Start();
        first.Join();
        // Running finalizers means a helper that let go of the mutex when collected would let the
        // second helper own it.
        GC.Collect();
        GC.WaitForPendingFinalizers();

        using var second = new MutexHelper(name);
        Assert.False(second.IsOwner);
    }

    /// <summary>
    /// Appends on the calling thread, unlike Progress&lt;T&gt;, which posts to a captured
    /// synchronization context, so _reports is complete as soon as the call returns.
    /// </summary>
    private sealed class Reporter(List<ProgressReportModel> reports) : IProgress<ProgressReportModel>
    {
        public void Report(ProgressReportModel value) => reports.Add(value);
    }
}
