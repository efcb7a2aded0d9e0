// Stands in for the event arguments of the WiX bootstrapper application API: only what the installer reads.
namespace WixToolset.BootstrapperApplicationApi;

public class CancellableHResultEventArgs : EventArgs { public bool Cancel { get; set; } }
public class ResultEventArgs : EventArgs { public Result Result { get; set; } }

public class ApplyBeginEventArgs : CancellableHResultEventArgs { public int PhaseCount { get; init; } }
public class ApplyCompleteEventArgs : EventArgs { public int Status { get; init; } public ApplyRestart Restart { get; init; } }
public class ApplyDowngradeEventArgs : EventArgs { }
public class BeginMsiTransactionBeginEventArgs : CancellableHResultEventArgs { }
public class BeginMsiTransactionCompleteEventArgs : EventArgs { }
public class CacheAcquireBeginEventArgs : CancellableHResultEventArgs { }
public class CacheAcquireCompleteEventArgs : EventArgs { public int Status { get; init; } }
public class CacheAcquireProgressEventArgs : CancellableHResultEventArgs { public string PackageOrContainerId { get; init; } public int OverallPercentage { get; init; } }
public class CacheAcquireResolvingEventArgs : CancellableHResultEventArgs { }
public class CacheBeginEventArgs : CancellableHResultEventArgs { }
public class CacheCompleteEventArgs : EventArgs { }
public class CacheContainerOrPayloadVerifyBeginEventArgs : CancellableHResultEventArgs { }
public class CacheContainerOrPayloadVerifyCompleteEventArgs : EventArgs { }
public class CacheContainerOrPayloadVerifyProgressEventArgs : CancellableHResultEventArgs { public string PackageOrContainerId { get; init; } public int OverallPercentage { get; init; } }
public class CachePackageBeginEventArgs : CancellableHResultEventArgs { }
public class CachePackageCompleteEventArgs : EventArgs { }
public class CachePackageNonVitalValidationFailureEventArgs : EventArgs { }
public class CachePayloadExtractBeginEventArgs : CancellableHResultEventArgs { }
public class CachePayloadExtractCompleteEventArgs : EventArgs { }
public class CachePayloadExtractProgressEventArgs : CancellableHResultEventArgs { public string PackageOrContainerId { get; init; } public int OverallPercentage { get; init; } }
public class CacheVerifyBeginEventArgs : CancellableHResultEventArgs { }
public class CacheVerifyCompleteEventArgs : EventArgs { }
public class CacheVerifyProgressEventArgs : CancellableHResultEventArgs { public string PackageOrContainerId { get; init; } public int OverallPercentage { get; init; } }
public class CommitMsiTransactionBeginEventArgs : CancellableHResultEventArgs { }
public class CommitMsiTransactionCompleteEventArgs : EventArgs { }
/// <summary>
/// This type is not cancellable in this stub, unlike WiX, where it derives from
/// CancellableHResultEventArgs, so no handler can end detect from this event.
/// </summary>
public class DetectBeginEventArgs : EventArgs { public RegistrationType RegistrationType { get; init; } }
public class DetectCompatibleMsiPackageEventArgs : EventArgs { }
public class DetectCompleteEventArgs : EventArgs { public int Status { get; init; } }
public class DetectForwardCompatibleBundleEventArgs : EventArgs { }
public class DetectMsiFeatureEventArgs : EventArgs { }
public class DetectPackageBeginEventArgs : EventArgs { }
public class DetectPackageCompleteEventArgs : EventArgs { public string PackageId { get; init; } }
public class DetectPatchTargetEventArgs : EventArgs { }
/// <summary>
/// This type is not cancellable in this stub, unlike the WiX type, which carries a Cancel flag.
/// </summary>
public class DetectRelatedBundleEventArgs : EventArgs { public string ProductCode { get; init; } public RelationType RelationType { get; init; } public bool PerMachine { get; init; } public string Version { get; init; } }
public class DetectRelatedBundlePackageEventArgs : EventArgs { }
public class DetectRelatedMsiPackageEventArgs : EventArgs { }
public class DetectUpdateEventArgs : EventArgs { }
public class DetectUpdateBeginEventArgs : EventArgs { }
public class DetectUpdateCompleteEventArgs : EventArgs { }
public class ElevateBeginEventArgs : CancellableHResultEventArgs { }
public class ElevateCompleteEventArgs : EventArgs { }
/// <summary>
/// This type lacks the Result of ResultEventArgs in this stub, unlike WiX, where an error handler
/// sets Result to choose how the engine goes on.
/// </summary>
public class ErrorEventArgs : EventArgs { }
public class ExecuteBeginEventArgs : CancellableHResultEventArgs { }
public class ExecuteCompleteEventArgs : EventArgs { }
public class ExecuteFilesInUseEventArgs : ResultEventArgs { }
public class ExecuteMsiMessageEventArgs : ResultEventArgs { }
public class ExecutePackageBeginEventArgs : CancellableHResultEventArgs { }
public class ExecutePackageCompleteEventArgs : EventArgs { }
public class ExecutePatchTargetEventArgs : CancellableHResultEventArgs { }
public class ExecuteProcessCancelEventArgs : EventArgs { }
public class ExecuteProgressEventArgs : CancellableHResultEventArgs { public string PackageId { get; init; } public int ProgressPercentage { get; init; } public int OverallPercentage { get; init; } }
public class LaunchApprovedExeBeginEventArgs : CancellableHResultEventArgs { }
public class LaunchApprovedExeCompleteEventArgs : EventArgs { }
public class PauseAutomaticUpdatesBeginEventArgs : EventArgs { }
public class PauseAutomaticUpdatesCompleteEventArgs : EventArgs { }
public class PlanBeginEventArgs : CancellableHResultEventArgs { }
public class PlanCompatibleMsiPackageBeginEventArgs : CancellableHResultEventArgs { }
public class PlanCompatibleMsiPackageCompleteEventArgs : EventArgs { }
public class PlanCompleteEventArgs : EventArgs { public int Status { get; init; } }
public class PlanForwardCompatibleBundleEventArgs : CancellableHResultEventArgs { }
public class PlanMsiFeatureEventArgs : CancellableHResultEventArgs { }
public class PlanMsiPackageEventArgs : CancellableHResultEventArgs { }
public class PlanPackageBeginEventArgs : CancellableHResultEventArgs { }
public class PlanPackageCompleteEventArgs : EventArgs { }
public class PlanPatchTargetEventArgs : CancellableHResultEventArgs { }
public class PlanRelatedBundleEventArgs : CancellableHResultEventArgs { }
public class PlanRelatedBundleTypeEventArgs : CancellableHResultEventArgs { }
public class PlanRestoreRelatedBundleEventArgs : CancellableHResultEventArgs { }
public class PlanRollbackBoundaryEventArgs : CancellableHResultEventArgs { }
public class PlannedCompatiblePackageEventArgs : EventArgs { }
public class PlannedPackageEventArgs : EventArgs { }
public class ProgressEventArgs : CancellableHResultEventArgs { }
public class RegisterBeginEventArgs : CancellableHResultEventArgs { }
public class RegisterCompleteEventArgs : EventArgs { }
public class RollbackMsiTransactionBeginEventArgs : EventArgs { }
public class RollbackMsiTransactionCompleteEventArgs : EventArgs { }
public class ShutdownEventArgs : EventArgs { }
public class StartupEventArgs : EventArgs { }
public class SystemRestorePointBeginEventArgs : EventArgs { }
public class SystemRestorePointCompleteEventArgs : EventArgs { }
public class UnregisterBeginEventArgs : EventArgs { }
public class UnregisterCompleteEventArgs : EventArgs { }
