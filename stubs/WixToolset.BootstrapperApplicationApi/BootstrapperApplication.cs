// Stands in for the interfaces and the application base class of the WiX bootstrapper application API.
using System.Reflection;

// The events are raised by name through Raise, which the compiler does not see.
#pragma warning disable CS0067

namespace WixToolset.BootstrapperApplicationApi;

/// <summary>
/// The engine reaches the application through Run and one generic Raise per event in this stub,
/// unlike the WiX interface, whose engine calls a separate method for each event.
/// </summary>
public interface IBootstrapperApplication
{
    /// <summary>
    /// Called by the host with the engine and the command; returns when the application is done.
    /// </summary>
    void Run(IEngine engine, IBootstrapperCommand command);

    /// <summary>
    /// Called by the engine to raise the event that takes <typeparamref name="T"/>.
    /// </summary>
    void Raise<T>(T e) where T : EventArgs;
}

public interface IDefaultBootstrapperApplication
{
    event EventHandler<ElevateBeginEventArgs> ElevateBegin;
    event EventHandler<PlanBeginEventArgs> PlanBegin;
    event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
    event EventHandler<PlanPatchTargetEventArgs> PlanPatchTarget;
    event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
    event EventHandler<PlanMsiPackageEventArgs> PlanMsiPackage;
    event EventHandler<PlanCompatibleMsiPackageBeginEventArgs> PlanCompatibleMsiPackageBegin;
    event EventHandler<PlanForwardCompatibleBundleEventArgs> PlanForwardCompatibleBundle;
    event EventHandler<PlanRollbackBoundaryEventArgs> PlanRollbackBoundary;
    event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
    event EventHandler<PlanRelatedBundleTypeEventArgs> PlanRelatedBundleType;
    event EventHandler<PlanRestoreRelatedBundleEventArgs> PlanRestoreRelatedBundle;
    event EventHandler<ApplyBeginEventArgs> ApplyBegin;
    event EventHandler<LaunchApprovedExeBeginEventArgs> LaunchApprovedExeBegin;
    event EventHandler<ExecuteBeginEventArgs> ExecuteBegin;
    event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
    event EventHandler<ExecutePatchTargetEventArgs> ExecutePatchTarget;
    event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
    event EventHandler<BeginMsiTransactionBeginEventArgs> BeginMsiTransactionBegin;
    event EventHandler<CommitMsiTransactionBeginEventArgs> CommitMsiTransactionBegin;
    event EventHandler<CacheBeginEventArgs> CacheBegin;
    event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin;
    event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
    event EventHandler<CacheAcquireResolvingEventArgs> CacheAcquireResolving;
    event EventHandler<CachePackageBeginEventArgs> CachePackageBegin;
    event EventHandler<CacheContainerOrPayloadVerifyBeginEventArgs> CacheContainerOrPayloadVerifyBegin;
    event EventHandler<CacheContainerOrPayloadVerifyProgressEventArgs> CacheContainerOrPayloadVerifyProgress;
    event EventHandler<CachePayloadExtractBeginEventArgs> CachePayloadExtractBegin;
    event EventHandler<CachePayloadExtractProgressEventArgs> CachePayloadExtractProgress;
    event EventHandler<CacheVerifyBeginEventArgs> CacheVerifyBegin;
    event EventHandler<CacheVerifyProgressEventArgs> CacheVerifyProgress;
    event EventHandler<RegisterBeginEventArgs> RegisterBegin;
    event EventHandler<ProgressEventArgs> Progress;
    event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
    event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;
    event EventHandler<CacheCompleteEventArgs> CacheComplete;
    event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
    event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
    event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
    event EventHandler<ApplyDowngradeEventArgs> ApplyDowngrade;
    event EventHandler<ExecuteCompleteEventArgs> ExecuteComplete;
    event EventHandler<ElevateCompleteEventArgs> ElevateComplete;
    event EventHandler<BeginMsiTransactionCompleteEventArgs> BeginMsiTransactionComplete;
    event EventHandler<CommitMsiTransactionCompleteEventArgs> CommitMsiTransactionComplete;
    event EventHandler<RollbackMsiTransactionBeginEventArgs> RollbackMsiTransactionBegin;
    event EventHandler<RollbackMsiTransactionCompleteEventArgs> RollbackMsiTransactionComplete;
    event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete;
    event EventHandler<CacheContainerOrPayloadVerifyCompleteEventArgs> CacheContainerOrPayloadVerifyComplete;
    event EventHandler<CachePackageCompleteEventArgs> CachePackageComplete;
    event EventHandler<CachePackageNonVitalValidationFailureEventArgs> CachePackageNonVitalValidationFailure;
    event EventHandler<CachePayloadExtractCompleteEventArgs> CachePayloadExtractComplete;
    event EventHandler<CacheVerifyCompleteEventArgs> CacheVerifyComplete;
    event EventHandler<PauseAutomaticUpdatesBeginEventArgs> PauseAutomaticUpdatesBegin;
    event EventHandler<PauseAutomaticUpdatesCompleteEventArgs> PauseAutomaticUpdatesComplete;
    event EventHandler<SystemRestorePointBeginEventArgs> SystemRestorePointBegin;
    event EventHandler<SystemRestorePointCompleteEventArgs> SystemRestorePointComplete;
    event EventHandler<LaunchApprovedExeCompleteEventArgs> LaunchApprovedExeComplete;
    event EventHandler<RegisterCompleteEventArgs> RegisterComplete;
    event EventHandler<UnregisterBeginEventArgs> UnregisterBegin;
    event EventHandler<UnregisterCompleteEventArgs> UnregisterComplete;
    event EventHandler<ExecuteProcessCancelEventArgs> ExecuteProcessCancel;
    event EventHandler<ErrorEventArgs> Error;
    event EventHandler<StartupEventArgs> Startup;
    event EventHandler<ShutdownEventArgs> Shutdown;
    event EventHandler<DetectBeginEventArgs> DetectBegin;
    event EventHandler<DetectCompleteEventArgs> DetectComplete;
    event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
    event EventHandler<DetectRelatedBundlePackageEventArgs> DetectRelatedBundlePackage;
    event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
    event EventHandler<DetectUpdateEventArgs> DetectUpdate;
    event EventHandler<DetectUpdateBeginEventArgs> DetectUpdateBegin;
    event EventHandler<DetectUpdateCompleteEventArgs> DetectUpdateComplete;
    event EventHandler<DetectForwardCompatibleBundleEventArgs> DetectForwardCompatibleBundle;
    event EventHandler<DetectPackageBeginEventArgs> DetectPackageBegin;
    event EventHandler<DetectPatchTargetEventArgs> DetectPatchTarget;
    event EventHandler<DetectCompatibleMsiPackageEventArgs> DetectCompatibleMsiPackage;
    event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
    event EventHandler<PlanCompleteEventArgs> PlanComplete;
    event EventHandler<PlanPackageCompleteEventArgs> PlanPackageComplete;
    event EventHandler<PlanCompatibleMsiPackageCompleteEventArgs> PlanCompatibleMsiPackageComplete;
    event EventHandler<PlannedPackageEventArgs> PlannedPackage;
    event EventHandler<PlannedCompatiblePackageEventArgs> PlannedCompatiblePackage;
}

/// <summary>
/// Only a part of the WiX engine interface is declared in this stub; the library also has members
/// such as EvaluateCondition, FormatString and SetVariableNumeric.
/// </summary>
public interface IEngine
{
    void Detect();
    void Plan(LaunchAction action);
    void Apply(IntPtr hwndParent);
    void Quit(int exitCode);
    void Log(LogLevel level, string message);
    int SendEmbeddedProgress(int progressPercentage, int overallPercentage);
    int CompareVersions(string version1, string version2);
    bool ContainsVariable(string name);
    string GetVariableString(string name);
    string GetVariableVersion(string name);
    void SetVariableString(string name, string value, bool formatted);
}

/// <summary>
/// The command in this stub carries four values, unlike the WiX command, which also holds others
/// such as the restart mode and the layout directory.
/// </summary>
public interface IBootstrapperCommand
{
    string CommandLine { get; }
    Display Display { get; }
    LaunchAction Action { get; }
    ResumeType Resume { get; }
}

public interface IBundleInfo
{
    IDictionary<string, IPackageInfo> Packages { get; }
    IPackageInfo AddRelatedBundleAsPackage(string productCode, RelationType relationType, bool perMachine, string version);
}

public interface IPackageInfo
{
    string Id { get; }
    string DisplayName { get; }
}

/// <summary>
/// Events in this stub are fired only by Raise, unlike the WiX class, which fires each one from a
/// protected virtual On method that a derived application can override.
/// </summary>
public abstract class BootstrapperApplication : IBootstrapperApplication, IDefaultBootstrapperApplication
{
    public event EventHandler<ElevateBeginEventArgs> ElevateBegin;
    public event EventHandler<PlanBeginEventArgs> PlanBegin;
    public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
    public event EventHandler<PlanPatchTargetEventArgs> PlanPatchTarget;
    public event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
    public event EventHandler<PlanMsiPackageEventArgs> PlanMsiPackage;
    public event EventHandler<PlanCompatibleMsiPackageBeginEventArgs> PlanCompatibleMsiPackageBegin;
    public event EventHandler<PlanForwardCompatibleBundleEventArgs> PlanForwardCompatibleBundle;
    public event EventHandler<PlanRollbackBoundaryEventArgs> PlanRollbackBoundary;
    public event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
    public event EventHandler<PlanRelatedBundleTypeEventArgs> PlanRelatedBundleType;
    public event EventHandler<PlanRestoreRelatedBundleEventArgs> PlanRestoreRelatedBundle;
    public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
    public event EventHandler<LaunchApprovedExeBeginEventArgs> LaunchApprovedExeBegin;
    public event EventHandler<ExecuteBeginEventArgs> ExecuteBegin;
    public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
    public event EventHandler<ExecutePatchTargetEventArgs> ExecutePatchTarget;
    public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
    public event EventHandler<BeginMsiTransactionBeginEventArgs> BeginMsiTransactionBegin;
    public event EventHandler<CommitMsiTransactionBeginEventArgs> CommitMsiTransactionBegin;
    public event EventHandler<CacheBeginEventArgs> CacheBegin;
    public event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin;
    public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
    public event EventHandler<CacheAcquireResolvingEventArgs> CacheAcquireResolving;
    public event EventHandler<CachePackageBeginEventArgs> CachePackageBegin;
    public event EventHandler<CacheContainerOrPayloadVerifyBeginEventArgs> CacheContainerOrPayloadVerifyBegin;
    public event EventHandler<CacheContainerOrPayloadVerifyProgressEventArgs> CacheContainerOrPayloadVerifyProgress;
    public event EventHandler<CachePayloadExtractBeginEventArgs> CachePayloadExtractBegin;
    public event EventHandler<CachePayloadExtractProgressEventArgs> CachePayloadExtractProgress;
    public event EventHandler<CacheVerifyBeginEventArgs> CacheVerifyBegin;
    public event EventHandler<CacheVerifyProgressEventArgs> CacheVerifyProgress;
    public event EventHandler<RegisterBeginEventArgs> RegisterBegin;
    public event EventHandler<ProgressEventArgs> Progress;
    public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
    public event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;
    public event EventHandler<CacheCompleteEventArgs> CacheComplete;
    public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
    public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
    public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
    public event EventHandler<ApplyDowngradeEventArgs> ApplyDowngrade;
    public event EventHandler<ExecuteCompleteEventArgs> ExecuteComplete;
    public event EventHandler<ElevateCompleteEventArgs> ElevateComplete;
    public event EventHandler<BeginMsiTransactionCompleteEventArgs> BeginMsiTransactionComplete;
    public event EventHandler<CommitMsiTransactionCompleteEventArgs> CommitMsiTransactionComplete;
    public event EventHandler<RollbackMsiTransactionBeginEventArgs> RollbackMsiTransactionBegin;
    public event EventHandler<RollbackMsiTransactionCompleteEventArgs> RollbackMsiTransactionComplete;
    public event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete;
    public event EventHandler<CacheContainerOrPayloadVerifyCompleteEventArgs> CacheContainerOrPayloadVerifyComplete;
    public event EventHandler<CachePackageCompleteEventArgs> CachePackageComplete;
    public event EventHandler<CachePackageNonVitalValidationFailureEventArgs> CachePackageNonVitalValidationFailure;
    public event EventHandler<CachePayloadExtractCompleteEventArgs> CachePayloadExtractComplete;
    public event EventHandler<CacheVerifyCompleteEventArgs> CacheVerifyComplete;
    public event EventHandler<PauseAutomaticUpdatesBeginEventArgs> PauseAutomaticUpdatesBegin;
    public event EventHandler<PauseAutomaticUpdatesCompleteEventArgs> PauseAutomaticUpdatesComplete;
    public event EventHandler<SystemRestorePointBeginEventArgs> SystemRestorePointBegin;
    public event EventHandler<SystemRestorePointCompleteEventArgs> SystemRestorePointComplete;
    public event EventHandler<LaunchApprovedExeCompleteEventArgs> LaunchApprovedExeComplete;
    public event EventHandler<RegisterCompleteEventArgs> RegisterComplete;
    public event EventHandler<UnregisterBeginEventArgs> UnregisterBegin;
    public event EventHandler<UnregisterCompleteEventArgs> UnregisterComplete;
    public event EventHandler<ExecuteProcessCancelEventArgs> ExecuteProcessCancel;
    public event EventHandler<ErrorEventArgs> Error;
    public event EventHandler<StartupEventArgs> Startup;
    public event EventHandler<ShutdownEventArgs> Shutdown;
    public event EventHandler<DetectBeginEventArgs> DetectBegin;
    public event EventHandler<DetectCompleteEventArgs> DetectComplete;
    public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
    public event EventHandler<DetectRelatedBundlePackageEventArgs> DetectRelatedBundlePackage;
    public event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
    public event EventHandler<DetectUpdateEventArgs> DetectUpdate;
    public event EventHandler<DetectUpdateBeginEventArgs> DetectUpdateBegin;
    public event EventHandler<DetectUpdateCompleteEventArgs> DetectUpdateComplete;
    public event EventHandler<DetectForwardCompatibleBundleEventArgs> DetectForwardCompatibleBundle;
    public event EventHandler<DetectPackageBeginEventArgs> DetectPackageBegin;
    public event EventHandler<DetectPatchTargetEventArgs> DetectPatchTarget;
    public event EventHandler<DetectCompatibleMsiPackageEventArgs> DetectCompatibleMsiPackage;
    public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
    public event EventHandler<PlanCompleteEventArgs> PlanComplete;
    public event EventHandler<PlanPackageCompleteEventArgs> PlanPackageComplete;
    public event EventHandler<PlanCompatibleMsiPackageCompleteEventArgs> PlanCompatibleMsiPackageComplete;
    public event EventHandler<PlannedPackageEventArgs> PlannedPackage;
    public event EventHandler<PlannedCompatiblePackageEventArgs> PlannedCompatiblePackage;

    public abstract void Run(IEngine engine, IBootstrapperCommand command);

    // An event's backing field bears the event's name: its EventArgs type name less "EventArgs".
    public void Raise<T>(T e) where T : EventArgs =>
        (typeof(BootstrapperApplication).GetField(typeof(T).Name[..^9], BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) as EventHandler<T>)?.Invoke(this, e);
}
