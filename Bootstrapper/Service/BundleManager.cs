/*
 * Keeps one shared bootstrapper session for the WiX engine: it records what detection found,
 * drives planning and applying, and forwards engine callbacks to ApplicationManager. InitInstance
 * builds the single object. The constructor reads bundle metadata and subscribes handlers for the
 * cancel, progress, detect, plan and apply callbacks, so ApplicationManager.Instance must already
 * exist by then. The detect handlers work out RelatedBundleStatus. OnDetectComplete may start
 * PlanAndApply, whose Engine.Plan call leads to OnPlanComplete, which calls Engine.Apply.
 * OnApplyComplete then records the final status and either shuts down or raises ApplyPhaseComplete
 * for the UI. Numeric and enum state lives in long fields read with Interlocked, and string state
 * sits behind one lock, because engine callbacks and UI code both read and write it.
 */
using System.Text;
using Bootstrapper.CustomEventArgs;
using Bootstrapper.CustomExceptions;
using Bootstrapper.Enums;
using Bootstrapper.Util;
using WixToolset.BootstrapperApplicationApi;
using ErrorEventArgs = WixToolset.BootstrapperApplicationApi.ErrorEventArgs;

namespace Bootstrapper.Service;

/// <summary>
/// Most engine handlers here are empty virtual methods. Only the detect, plan, apply and
/// cache-acquire handlers with bodies change shared state.
/// </summary>
internal class BundleManager
{
    #region Properties

    /// <summary>
    /// Assigned once by InitInstance. If the constructor throws, the assignment never happens and
    /// the field stays null.
    /// </summary>
    private static BundleManager _instance;
    /// <summary>
    /// Guards only the string fields (related bundle id, name, version and error message). Enum and
    /// numeric state uses Interlocked instead.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Held as a long so Interlocked.Read and Exchange can be used on it. RelatedBundleStatus casts
    /// it to and from BundleStateEnum.
    /// </summary>
    private long _relatedBundleStatus;
    private string _relatedBundleId;
    private string _relatedBundleName;
    private string _relatedBundleVersion;
    /// <summary>
    /// Same long-backed Interlocked pattern as _relatedBundleStatus, exposed as BaStateEnum through
    /// BaStatus.
    /// </summary>
    private long _baStatus;
    /// <summary>
    /// Last phase status code from the detect, plan or apply completion handlers. Begin handlers
    /// reset it to 0.
    /// </summary>
    private long _phaseResult;
    /// <summary>
    /// The LaunchAction most recently passed to PlanAndApply, stored as a long for Interlocked
    /// access.
    /// </summary>
    private long _plannedAction;
    private string _errorMessage;
    /// <summary>
    /// Exposed as a bool through CancelRequested, which treats only the value 1 as true.
    /// </summary>
    private long _cancelRequested; // set to 1 when we don't want to plan or want to stop planning.
    /// <summary>
    /// Written by OnDetectBegin and then by OnDetectRelatedBundle. It is read only in
    /// OnDetectComplete, when no related-bundle status was set. It is a plain field, unlike the
    /// Interlocked state above.
    /// </summary>
    private DetectionStateEnum _bundleDetectedState;

    // Define constants for variable names.
    private const string _varName_PartnerCode = "PartnerCode";
    /// <summary>
    /// Engine variable names read and written by the PartnerCode, RootFolderName and
    /// AdInstallerPath properties at the end of the class.
    /// </summary>
    private const string _varName_RootFolderName = "RootFolderName";
    private const string _varName_AdInstallerPath = "AdInstallerPath";

    #endregion

    #region Constructors

    /// <summary>
    /// Must be called exactly once, after ApplicationManager.Instance is available, because the
    /// constructor subscribes ApplicationManager methods. A second call throws
    /// InvalidOperationException.
    /// </summary>
    public static void InitInstance(
        IDefaultBootstrapperApplication ba,
        IEngine engine,
        IBootstrapperCommand commandInfo) {
        // Rejects re-initialisation so engine events are never subscribed twice by two instances.
        if(_instance != null) throw new InvalidOperationException();
        _instance = new BundleManager(ba, engine, commandInfo);
    }

    /// <summary>
    /// Throws InvalidOperationException until InitInstance has completed successfully.
    /// </summary>
    public static BundleManager Instance {
        get {
            return _instance ?? throw new InvalidOperationException();
        }
    }

    public IBootstrapperCommand CommandInfo { get; private set; }
    public IEngine Engine { get; private set; }
    /// <summary>
    /// Read from CommandInfo on every access. It decides, in OnApplyComplete and OnDetectComplete,
    /// whether the session runs unattended.
    /// </summary>
    public Display Display { get { return CommandInfo.Display; } }
    public IBundleInfo Bundle { get; }
    public string BundleVersion { get; }
    /// <summary>
    /// OnDetectRelatedBundle compares this with &lt;=, so the code depends on the numeric order of
    /// BundleStateEnum members.
    /// </summary>
    public BundleStateEnum RelatedBundleStatus
    {
        get { return (BundleStateEnum)Interlocked.Read(ref _relatedBundleStatus); }
        set { Interlocked.Exchange(ref _relatedBundleStatus, (long)value); }
    }
    public string RelatedBundleId
    {
        get { lock (_lock) { return _relatedBundleId; } }
        set { lock (_lock) { _relatedBundleId = value; } }
    }
    public string RelatedBundleName
    {
        get { lock (_lock) { return _relatedBundleName; } }
        set { lock (_lock) { _relatedBundleName = value; } }
    }
    public string RelatedBundleVersion
    {
        get { lock (_lock) { return _relatedBundleVersion; } }
        set { lock (_lock) { _relatedBundleVersion = value; } }
    }
    public BaStateEnum BaStatus
    {
        get { return (BaStateEnum)Interlocked.Read(ref _baStatus); }
        set { Interlocked.Exchange(ref _baStatus, (long)value); }
    }
    /// <summary>
    /// The int status is widened to long when stored and narrowed back when read, so any int status
    /// round-trips unchanged.
    /// </summary>
    public int PhaseResult
    {
        get { return (int)Interlocked.Read(ref _phaseResult); }
        set { Interlocked.Exchange(ref _phaseResult, value); }
    }
    public LaunchAction PlannedAction
    {
        get { return (LaunchAction)Interlocked.Read(ref _plannedAction); }
        set { Interlocked.Exchange(ref _plannedAction, (long)value); }
    }
    public string ErrorMessage
    {
        get { lock (_lock) { return _errorMessage; } }
        set { lock (_lock) { _errorMessage = value; } }
    }
    /// <summary>
    /// Convert.ToInt32 maps true to 1 and false to 0, matching the getter's test against 1.
    /// </summary>
    public bool CancelRequested
    {
        get { return Interlocked.Read(ref _cancelRequested) == 1; }
        set { Interlocked.Exchange(ref _cancelRequested, Convert.ToInt32(value)); }
    }
    /// <summary>
    /// A plain auto-property with no Interlocked or lock. OnCacheAcquireComplete sets it, and
    /// nothing in this class clears it.
    /// </summary>
    public BaErrorTypeEnum ErrorType { get; set; }
    /// <summary>
    /// A substring test on the whole command line, so any token containing "/include", for example
    /// "/includeX", also makes this true.
    /// </summary>
    public bool IncludeRun
    {
        get { return CommandInfo.CommandLine.Contains("/include"); }
    }
    /// <summary>
    /// Same substring test as IncludeRun, so "/automatic" also counts as "/auto".
    /// </summary>
    public bool AutoRun
    {
        get { return CommandInfo.CommandLine.Contains("/auto"); }
    }
    /// <summary>
    /// Set once in the constructor from the token that follows "/lang"; null if there is none.
    /// </summary>
    public string LanguageCode { get; private set; }

    #endregion

    /// <summary>
    /// Engine is assigned first because BundleVersion and GetLanguageCode both need it or
    /// CommandInfo. InitLogging runs last, so it logs the initial status values. Any exception is
    /// logged through the engine parameter and rethrown, so InitInstance leaves no half-built
    /// instance.
    /// </summary>
    private BundleManager(
        IDefaultBootstrapperApplication ba,
        IEngine engine,
        IBootstrapperCommand commandInfo) {
        try {
            Engine = engine;
            CommandInfo = commandInfo;

            // Loads the bundle's package table, which GetPackageName and OnDetectRelatedBundle
            // look up and extend.
            Bundle = new BootstrapperApplicationData().Bundle;
            BundleVersion = Engine.GetVariableVersion("WixBundleVersion");
            LanguageCode = GetLanguageCode();

            // The order matters: handlers on one event run in subscription order. On PlanBegin and
            // ApplyBegin, CheckForCancel runs before this class's OnPlanBegin and OnApplyBegin,
            // which read e.Cancel.
            SubscribeCancelEvents(ba);
            SubscribeProgressEvents(ba);
            SubscribeDetectEvents(ba);
            SubscribePlanEvents(ba);
            SubscribeApplyEvents(ba);

            InitLogging();
        } catch (Exception ex) {
            engine.Log(LogLevel.Error, $"{ex}");
            throw;
        }
    }

    /// <summary>
    /// Splits on single spaces and takes the token after "/lang". For "/auto /lang fr" the tokens
    /// are ["/auto", "/lang", "fr"], the index is 1, and the result is "fr". Quoted values
    /// containing spaces are split as well.
    /// </summary>
    private string GetLanguageCode() {
        string[] args = CommandInfo.CommandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var langIndex = Array.IndexOf(args, "/lang");

        // Guards against "/lang" being the last token. In that case there is no value and the
        // method returns null.
        if (langIndex >= 0 && langIndex < args.Length - 1) {
            return args[langIndex + 1];
        }

        return null;
    }

    /// <summary>
    /// Writes one multi-line Standard-level log entry that snapshots state and command-line
    /// details.
    /// </summary>
    private void InitLogging() {
        var builder = new StringBuilder();

        // Blank values are replaced with readable placeholders so the log never shows an empty
        // field.
        string bundleErrorMessage = string.IsNullOrWhiteSpace(ErrorMessage) ? "None" : ErrorMessage;
        string installedVersion = string.IsNullOrWhiteSpace(RelatedBundleVersion)
            ? "Not installed" : RelatedBundleVersion;

        builder.AppendLine($"Bootstrapper status: {BaStatus}");
        builder.AppendLine($"Bundle status: {RelatedBundleStatus}");
        builder.AppendLine($"Bundle version: {BundleVersion}");
        builder.AppendLine($"Installed version: {installedVersion}");
        builder.AppendLine($"Planned action: {PlannedAction}");
        builder.AppendLine($"Result of last phase: {PhaseResult}");
        builder.AppendLine($"Bundle error message: {bundleErrorMessage}");
        builder.AppendLine($"Display: {CommandInfo.Display}");
        builder.AppendLine($"Command line: {CommandInfo.CommandLine}");
        builder.AppendLine($"Command line action: {CommandInfo.Action}");
        builder.AppendLine($"Command line resume: {CommandInfo.Resume}");

        Engine.Log(LogLevel.Standard, builder.ToString());
    }

    /// <summary>
    /// Returns the display name for an engine package id, or an empty string if the id is unknown
    /// or its DisplayName is blank. The related bundle is checked first because its name is built
    /// in OnDetectRelatedBundle, not taken from DisplayName.
    /// </summary>
    public string GetPackageName(string packageId) {
        var packageName = string.Empty;
        if (packageId == RelatedBundleId) {
            packageName = RelatedBundleName;
        } else {
            if (Bundle.Packages.TryGetValue(packageId, out IPackageInfo package)) {
                if (!string.IsNullOrWhiteSpace(package.DisplayName)) {
                    packageName = package.DisplayName;
                }
            }
        }
        return packageName;
    }

    /// <summary>
    /// This one call starts the whole plan-then-apply chain. On success OnPlanComplete calls
    /// Engine.Apply, so callers never call Apply themselves. The cancel flag is cleared before
    /// planning so an old request does not stop the new run.
    /// </summary>
    public void PlanAndApply(LaunchAction action) {
        PlannedAction = action;
        BaStatus = BaStateEnum.Planning;
        CancelRequested = false;
        Engine.Plan(action);
    }

    /// <summary>
    /// Same effect as setting BaStatus. OnApplyComplete and OnPlanComplete keep a Cancelled status
    /// set this way even if the engine reports success.
    /// </summary>
    public void ChangeBaStatus(BaStateEnum status) {
        BaStatus = status;
    }

    // CANCEL CHECKS
    private void SubscribeCancelEvents(IDefaultBootstrapperApplication ba) {
        // Every cancellable plan, cache, execute and apply callback goes to
        // ApplicationManager.CheckForCancel. The MSI message and files-in-use callbacks, which
        // carry a result for the engine, go to CheckResult instead.
        ba.ElevateBegin += ApplicationManager.Instance.CheckForCancel;
        ba.PlanBegin += ApplicationManager.Instance.CheckForCancel;
        ba.PlanPackageBegin += ApplicationManager.Instance.CheckForCancel;
        ba.PlanPatchTarget += ApplicationManager.Instance.CheckForCancel;
        ba.PlanMsiFeature += ApplicationManager.Instance.CheckForCancel;
        ba.PlanMsiPackage += ApplicationManager.Instance.CheckForCancel;
        ba.PlanCompatibleMsiPackageBegin += ApplicationManager.Instance.CheckForCancel;
        ba.PlanForwardCompatibleBundle += ApplicationManager.Instance.CheckForCancel;
        ba.PlanRollbackBoundary += ApplicationManager.Instance.CheckForCancel;
        ba.PlanRelatedBundle += ApplicationManager.Instance.CheckForCancel;
        ba.PlanRelatedBundleType += ApplicationManager.Instance.CheckForCancel;
        ba.PlanRestoreRelatedBundle += ApplicationManager.Instance.CheckForCancel;
        ba.ApplyBegin += ApplicationManager.Instance.CheckForCancel;
        ba.LaunchApprovedExeBegin += ApplicationManager.Instance.CheckForCancel;
        ba.ExecuteBegin += ApplicationManager.Instance.CheckForCancel;
        ba.ExecutePackageBegin += ApplicationManager.Instance.CheckForCancel;
        ba.ExecutePatchTarget += ApplicationManager.Instance.CheckForCancel;
        ba.ExecuteProgress += ApplicationManager.Instance.CheckForCancel;
        ba.BeginMsiTransactionBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CommitMsiTransactionBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CacheBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CacheAcquireBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CacheAcquireProgress += ApplicationManager.Instance.CheckForCancel;
        ba.CacheAcquireResolving += ApplicationManager.Instance.CheckForCancel;
        ba.CachePackageBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CacheContainerOrPayloadVerifyBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CacheContainerOrPayloadVerifyProgress += ApplicationManager.Instance.CheckForCancel;
        ba.CachePayloadExtractBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CachePayloadExtractProgress += ApplicationManager.Instance.CheckForCancel;
        ba.CacheVerifyBegin += ApplicationManager.Instance.CheckForCancel;
        ba.CacheVerifyProgress += ApplicationManager.Instance.CheckForCancel;
        ba.RegisterBegin += ApplicationManager.Instance.CheckForCancel;
        ba.Progress += ApplicationManager.Instance.CheckForCancel;
        ba.ExecuteMsiMessage += ApplicationManager.Instance.CheckResult;
        ba.ExecuteFilesInUse += ApplicationManager.Instance.CheckResult;
    }

    // PROGRESS
    private void SubscribeProgressEvents(IDefaultBootstrapperApplication ba) {
        // Forwards progress and begin/complete notifications to ApplicationManager for display.
        // Several of these events also have handlers in this class, which are subscribed later and
        // so run afterwards.
        ba.PlanBegin += ApplicationManager.Instance.OnPlanBegin;
        ba.ApplyBegin += ApplicationManager.Instance.OnApplyBegin;
        ba.CacheAcquireProgress += ApplicationManager.Instance.OnCacheAcquireProgress;
        ba.CachePayloadExtractProgress += ApplicationManager.Instance.OnCachePayloadExtractProgress;
        ba.CacheVerifyProgress += ApplicationManager.Instance.OnCacheVerifyProgress;
        ba.CacheContainerOrPayloadVerifyProgress += ApplicationManager.Instance.OnCacheContainerOrPayloadVerifyProgress;
        ba.CacheComplete += ApplicationManager.Instance.OnCacheComplete;
        ba.ExecutePackageComplete += ApplicationManager.Instance.OnExecutePackageComplete;
        ba.ExecuteProgress += ApplicationManager.Instance.OnApplyExecuteProgress;
        ba.DetectPackageComplete += ApplicationManager.Instance.OnDetectPackageComplete;
    }

    // APPLY PHASE
    public event EventHandler<EventArgs> ApplyPhaseComplete;
    /// <summary>
    /// OnApplyBegin raises ApplyPhaseBegin only when apply is not cancelled. OnApplyComplete raises
    /// ApplyPhaseComplete only under Full display.
    /// </summary>
    public event EventHandler<EventArgs> ApplyPhaseBegin;

    /// <summary>
    /// ApplicationManager subscribes to this class's own apply events before the engine events are
    /// hooked, so those events already have listeners when apply callbacks arrive.
    /// </summary>
    private void SubscribeApplyEvents(IDefaultBootstrapperApplication ba) {
        ApplyPhaseComplete += ApplicationManager.Instance.OnApplyPhaseComplete;
        ApplyPhaseBegin += ApplicationManager.Instance.OnApplyPhaseBegin;
        ba.ApplyBegin += OnApplyBegin;
        ba.ApplyComplete += OnApplyComplete;
        ba.ApplyDowngrade += OnApplyDowngrade;
        ba.ExecuteBegin += OnExecuteBegin;
        ba.ExecuteComplete += OnExecuteComplete;
        ba.ElevateBegin += OnElevateBegin;
        ba.ElevateComplete += OnElevateComplete;
        ba.ExecutePatchTarget += OnExecutePatchTarget;
        ba.BeginMsiTransactionBegin += OnBeginMsiTransactionBegin;
        ba.BeginMsiTransactionComplete += OnBeginMsiTransactionComplete;
        ba.CommitMsiTransactionBegin += OnCommitMsiTransactionBegin;
        ba.CommitMsiTransactionComplete += OnCommitMsiTransactionComplete;
        ba.RollbackMsiTransactionBegin += OnRollbackMsiTransactionBegin;
        ba.RollbackMsiTransactionComplete += OnRollbackMsiTransactionComplete;
        ba.CacheBegin += OnCacheBegin;
        ba.CacheComplete += OnCacheComplete;
        ba.CacheAcquireBegin += OnCacheAcquireBegin;
        ba.CacheAcquireComplete += OnCacheAcquireComplete;
        ba.CacheAcquireResolving += OnCacheAcquireResolving;
        ba.CacheAcquireProgress += OnCacheAcquireProgress;
        ba.CacheContainerOrPayloadVerifyBegin += OnCacheContainerOrPayloadVerifyBegin;
        ba.CacheContainerOrPayloadVerifyComplete += OnCacheContainerOrPayloadVerifyComplete;
        ba.CacheContainerOrPayloadVerifyProgress += OnCacheContainerOrPayloadVerifyProgress;
        ba.CachePackageBegin += OnCachePackageBegin;
        ba.CachePackageComplete += OnCachePackageComplete;
        ba.CachePackageNonVitalValidationFailure += OnCachePackageNonVitalValidationFailure;
        ba.CachePayloadExtractBegin += OnCachePayloadExtractBegin;
        ba.CachePayloadExtractComplete += OnCachePayloadExtractComplete;
        ba.CachePayloadExtractProgress += OnCachePayloadExtractProgress;
        ba.CacheVerifyBegin += OnCacheVerifyBegin;
        ba.CacheVerifyComplete += OnCacheVerifyComplete;
        ba.CacheVerifyProgress += OnCacheVerifyProgress;
        ba.ExecutePackageBegin += OnExecutePackageBegin;
        ba.ExecutePackageComplete += OnExecutePackageComplete;
        ba.ExecuteProgress += OnExecuteProgress;
        ba.PauseAutomaticUpdatesBegin += OnPauseAutomaticUpdatesBegin;
        ba.PauseAutomaticUpdatesComplete += OnPauseAutomaticUpdatesComplete;
        ba.SystemRestorePointBegin += OnSystemRestorePointBegin;
        ba.SystemRestorePointComplete += OnSystemRestorePointComplete;
        ba.LaunchApprovedExeBegin += OnLaunchApprovedExeBegin;
        ba.LaunchApprovedExeComplete += OnLaunchApprovedExeComplete;
        ba.RegisterBegin += OnRegisterBegin;
        ba.RegisterComplete += OnRegisterComplete;
        ba.UnregisterBegin += OnUnregisterBegin;
        ba.UnregisterComplete += OnUnregisterComplete;
        ba.Progress += OnProgress;
        ba.ExecuteMsiMessage += OnExecuteMsiMessage;
        ba.ExecuteProcessCancel += OnExecuteProcessCancel;
        ba.ExecuteFilesInUse += OnExecuteFilesInUse;
        ba.Error += OnError;
    }

    /// <summary>
    /// Clears the phase result and error message even when apply is cancelled. On cancel, BaStatus
    /// is left as it is and ApplyPhaseBegin is not raised. Any exception is wrapped in
    /// PhaseException.
    /// </summary>
    public virtual void OnApplyBegin(object sender, ApplyBeginEventArgs e) {
        try {
            PhaseResult = 0;
            ErrorMessage = string.Empty;

            if (e.Cancel) {
                return;
            }

            BaStatus = BaStateEnum.Applying;

            ApplyPhaseBegin?.Invoke(this, EventArgs.Empty);
        } catch (Exception ex) {
            throw new PhaseException(ex);
        }
    }

    /// <summary>
    /// Sets the final status from e.Status. The finally block runs even if the status logic throws,
    /// so a non-Full session always shuts down and a Full session always notifies the UI, before
    /// any PhaseException propagates.
    /// </summary>
    public virtual void OnApplyComplete(object sender, ApplyCompleteEventArgs e) {
        try {
            PhaseResult = e.Status;

            // A Cancelled status set earlier wins over the engine result. A success status after a
            // cancel request still ends as Cancelled.
            if (BaStatus == BaStateEnum.Cancelled || e.Status == ErrorHelper.UserCancelled) {
                BaStatus = BaStateEnum.Cancelled;
            } else if (ErrorHelper.HResultIsFailure(e.Status)) {
                BaStatus = BaStateEnum.Failed;

                // Status is Failed either way. The pending-reboot message is written to the log
                // only when the UI is shown.
                if (e.Restart == ApplyRestart.RestartRequired) {
                    if (ApplicationManager.Instance.IsUiShown) {
                        Engine.Log(LogLevel.Error, "This machine has other pending updates that require a reboot before the app can be installed. Please restart, then try installing again.");
                    }
                }
            } else {
                BaStatus = BaStateEnum.Applied;
            }
        } catch (Exception ex) {
            throw new PhaseException(ex);
        } finally {
            // Any display mode other than Full (for example None or Passive) has no window waiting
            // for ApplyPhaseComplete, so the session ends here.
            if (Display != Display.Full) {
                ApplicationManager.Instance.ShutDown();
            } else {
                ApplyPhaseComplete?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Empty virtual hook: the base class ignores engine errors, and a derived class may override
    /// it. The other empty handlers in this class follow the same pattern.
    /// </summary>
    public virtual void OnError(object sender, ErrorEventArgs e) {

    }

    public virtual void OnApplyDowngrade(object sender, ApplyDowngradeEventArgs e) {

    }

    public virtual void OnExecuteBegin(object sender, ExecuteBeginEventArgs e) {

    }

    public virtual void OnExecuteComplete(object sender, ExecuteCompleteEventArgs e) {

    }

    public virtual void OnExecuteProgress(object sender, ExecuteProgressEventArgs e) {

    }

    public virtual void OnExecutePatchTarget(object sender, ExecutePatchTargetEventArgs e) {

    }

    public virtual void OnBeginMsiTransactionBegin(object sender, BeginMsiTransactionBeginEventArgs e) {

    }

    public virtual void OnBeginMsiTransactionComplete(object sender, BeginMsiTransactionCompleteEventArgs e) {

    }

    public virtual void OnCommitMsiTransactionBegin(object sender, CommitMsiTransactionBeginEventArgs e) {

    }

    public virtual void OnCommitMsiTransactionComplete(object sender, CommitMsiTransactionCompleteEventArgs e) {

    }

    public virtual void OnRollbackMsiTransactionBegin(object sender, RollbackMsiTransactionBeginEventArgs e) {

    }

    public virtual void OnRollbackMsiTransactionComplete(object sender, RollbackMsiTransactionCompleteEventArgs e) {

    }

    public virtual void OnCacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e) {

    }

    /// <summary>
    /// Only a DNS-name-not-resolved status changes ErrorType. Other acquire failures leave the
    /// previous value in place.
    /// </summary>
    public virtual void OnCacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e) {
        if (e.Status == ErrorHelper.DnsNameNotResolved) {
            ErrorType = BaErrorTypeEnum.NotConnectedInternet;
        }
    }

    public virtual void OnCacheAcquireResolving(object sender, CacheAcquireResolvingEventArgs e) {

    }

    public virtual void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e) {

    }

    public virtual void OnCacheBegin(object sender, CacheBeginEventArgs e) {

    }

    public virtual void OnCacheComplete(object sender, CacheCompleteEventArgs e) {

    }

    public virtual void OnCacheContainerOrPayloadVerifyBegin(object sender, CacheContainerOrPayloadVerifyBeginEventArgs e) {
    }

    public virtual void OnCacheContainerOrPayloadVerifyComplete(object sender, CacheContainerOrPayloadVerifyCompleteEventArgs e) {

    }

    public virtual void OnCacheContainerOrPayloadVerifyProgress(object sender, CacheContainerOrPayloadVerifyProgressEventArgs e) {

    }

    public virtual void OnCachePackageBegin(object sender, CachePackageBeginEventArgs e) {

    }

    public virtual void OnCachePackageComplete(object sender, CachePackageCompleteEventArgs e) {

    }

    public virtual void OnCachePackageNonVitalValidationFailure(object sender, CachePackageNonVitalValidationFailureEventArgs e) {

    }

    public virtual void OnCachePayloadExtractBegin(object sender, CachePayloadExtractBeginEventArgs e) {

    }

    public virtual void OnCachePayloadExtractComplete(object sender, CachePayloadExtractCompleteEventArgs e) {

    }

    public virtual void OnCachePayloadExtractProgress(object sender, CachePayloadExtractProgressEventArgs e) {

    }

    public virtual void OnCacheVerifyBegin(object sender, CacheVerifyBeginEventArgs e) {

    }

    public virtual void OnCacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e) {

    }

    public virtual void OnCacheVerifyProgress(object sender, CacheVerifyProgressEventArgs e) {

    }

    public virtual void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e) {

    }

    public virtual void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e) {

    }

    public virtual void OnPauseAutomaticUpdatesBegin(object sender, PauseAutomaticUpdatesBeginEventArgs e) {

    }

    public virtual void OnPauseAutomaticUpdatesComplete(object sender, PauseAutomaticUpdatesCompleteEventArgs e) {

    }

    public virtual void OnSystemRestorePointBegin(object sender, SystemRestorePointBeginEventArgs e) {

    }

    public virtual void OnSystemRestorePointComplete(object sender, SystemRestorePointCompleteEventArgs e) {

    }

    public virtual void OnElevateBegin(object sender, ElevateBeginEventArgs e) {

    }

    public virtual void OnElevateComplete(object sender, ElevateCompleteEventArgs e) {

    }

    public virtual void OnLaunchApprovedExeBegin(object sender, LaunchApprovedExeBeginEventArgs e) {

    }

    public virtual void OnLaunchApprovedExeComplete(object sender, LaunchApprovedExeCompleteEventArgs e) {

    }

    public virtual void OnRegisterBegin(object sender, RegisterBeginEventArgs e) {

    }

    public virtual void OnRegisterComplete(object sender, RegisterCompleteEventArgs e) {

    }

    public virtual void OnUnregisterBegin(object sender, UnregisterBeginEventArgs e) {

    }

    public virtual void OnUnregisterComplete(object sender, UnregisterCompleteEventArgs e) {

    }

    public virtual void OnProgress(object sender, ProgressEventArgs e) {

    }

    public virtual void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e) {

    }

    public virtual void OnExecuteProcessCancel(object sender, ExecuteProcessCancelEventArgs e) {

    }

    public virtual void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e) {

    }

    // DETECT PHASE
    public event EventHandler<DetectPhaseCompleteEventArgs> DetectPhaseComplete;

    /// <summary>
    /// ApplicationManager subscribes to DetectPhaseComplete before the engine's detect callbacks
    /// are hooked, so NotifyDetectComplete always has a listener when the UI is shown.
    /// </summary>
    private void SubscribeDetectEvents(IDefaultBootstrapperApplication ba) {
        DetectPhaseComplete += ApplicationManager.Instance.OnDetectPhaseComplete;
        ba.Startup += OnStartup;
        ba.Shutdown += OnShutdown;
        ba.DetectBegin += OnDetectBegin;
        ba.DetectComplete += OnDetectComplete;
        ba.DetectRelatedBundle += OnDetectRelatedBundle;
        ba.DetectRelatedBundlePackage += OnDetectRelatedBundlePackage;
        ba.DetectRelatedMsiPackage += OnDetectRelatedMsiPackage;
        ba.DetectUpdate += OnDetectUpdate;
        ba.DetectUpdateBegin += OnDetectUpdateBegin;
        ba.DetectUpdateComplete += OnDetectUpdateComplete;
        ba.DetectForwardCompatibleBundle += OnDetectForwardCompatibleBundle;
        ba.DetectPackageBegin += OnDetectPackageBegin;
        ba.DetectPackageComplete += OnDetectPackageComplete;
        ba.DetectPatchTarget += OnDetectPatchTarget;
        ba.DetectCompatibleMsiPackage += OnDetectCompatibleMsiPackage;
        ba.DetectMsiFeature += OnDetectMsiFeature;
    }

    public virtual void OnStartup(object sender, StartupEventArgs e) {

    }

    public virtual void OnShutdown(object sender, ShutdownEventArgs e) {

    }

    /// <summary>
    /// A Full registration type means this bundle is registered on the machine, so it counts as
    /// Present. Any other type counts as Absent, which OnDetectRelatedBundle may later change to
    /// Present.
    /// </summary>
    public virtual void OnDetectBegin(object sender, DetectBeginEventArgs e) {
        try {
            BaStatus = BaStateEnum.Detecting;

            if (e.RegistrationType == RegistrationType.Full) {
                _bundleDetectedState = DetectionStateEnum.Present;
            } else {
                _bundleDetectedState = DetectionStateEnum.Absent;
            }
        } catch (Exception ex) {
            throw new PhaseException(ex);
        }
    }

    /// <summary>
    /// Called once per related bundle. Only Upgrade relations change the detected state, the
    /// recorded version and RelatedBundleStatus. Every relation type is added as a package once,
    /// keyed by product code.
    /// </summary>
    public virtual void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e) {
        try {
            if (e.RelationType == RelationType.Upgrade) {
                _bundleDetectedState = DetectionStateEnum.Present;
                // Keeps the first Upgrade version seen. Later related bundles do not replace it,
                // even if their versions differ.
                if (string.IsNullOrWhiteSpace(RelatedBundleVersion)) {
                    RelatedBundleVersion = e.Version;
                }

                // A positive result means this bundle is newer. With BundleVersion 2.0 and a
                // related 1.5, the result is positive, giving OlderInstalled when the current
                // status is at or below Incompatible. A later related 3.0 gives a negative result
                // and sets NewerInstalled without any condition.
                int versionComparisonResult = Engine.CompareVersions(BundleVersion, e.Version);
                if (versionComparisonResult > 0) {
                    if (RelatedBundleStatus <= BundleStateEnum.Incompatible) {
                        RelatedBundleStatus = BundleStateEnum.OlderInstalled;
                    }
                } else if (versionComparisonResult == 0) {
                    if (RelatedBundleStatus == BundleStateEnum.NotInstalled) {
                        RelatedBundleStatus = BundleStateEnum.Current;
                    }
                } else {
                    RelatedBundleStatus = BundleStateEnum.NewerInstalled;
                }
            }

            // The related bundle becomes a package in Bundle.Packages so it can be planned and
            // named like the others. Its id is kept for GetPackageName. With WixBundleName "App"
            // and recorded version 1.5, the name is "App v1.5".
            if (!Bundle.Packages.ContainsKey(e.ProductCode)) {
                var packageInfo = Bundle.AddRelatedBundleAsPackage(e.ProductCode, e.RelationType, e.PerMachine, e.Version);
                RelatedBundleId = packageInfo.Id;
                if (Engine.ContainsVariable("WixBundleName")) {
                    var bundleName = Engine.GetVariableString("WixBundleName");
                    RelatedBundleName = $"{bundleName} v{RelatedBundleVersion}";
                } else {
                    RelatedBundleName = $"v{RelatedBundleVersion}";
                }
            }
        } catch (Exception ex) {
            throw new PhaseException(ex);
        }
    }

    /// <summary>
    /// Uses two try blocks so the UI is always told the detect result, through the finally block,
    /// before any follow-up plan starts. If the first block throws, followUpAction is still Unknown
    /// when reported, and no plan starts.
    /// </summary>
    public virtual void OnDetectComplete(object sender, DetectCompleteEventArgs e) {
        var followUpAction = LaunchAction.Unknown;

        try {
            PhaseResult = e.Status;

            // A message already recorded takes priority over the generic detect failure text.
            // Without a UI there is nobody to show the failure to, so the session shuts down.
            if (ErrorHelper.HResultIsFailure(e.Status)) { // Detection phase failed.
                if (string.IsNullOrEmpty(ErrorMessage)) {
                    ErrorMessage = $"Detect failed - {ErrorHelper.HResultToMessage(e.Status)}";
                }

                if (!ApplicationManager.Instance.IsUiShown) {
                    ApplicationManager.Instance.ShutDown();
                }
            } else {
                // Decide what we're going to do with the app.
                if (RelatedBundleStatus == BundleStateEnum.Unknown) {
                    // Reached only when no related-bundle event gave a status. The registration
                    // seen in OnDetectBegin then decides between Current, filling in this bundle's
                    // own version, and NotInstalled.
                    if (_bundleDetectedState == DetectionStateEnum.Present) {
                        RelatedBundleStatus = BundleStateEnum.Current;
                        if (string.IsNullOrWhiteSpace(RelatedBundleVersion)) {
                            RelatedBundleVersion = BundleVersion;
                        }
                    } else {
                        RelatedBundleStatus = BundleStateEnum.NotInstalled;
                    }
                }

                // Detection succeeded, so the session waits for either the follow-up action below
                // or a user choice.
                BaStatus = BaStateEnum.Waiting;

                // The command-line action runs on its own either for an uninstall resumed from
                // Suspend or under any display other than Full. Otherwise followUpAction stays
                // Unknown and the UI decides.
                if (CommandInfo.Action == LaunchAction.Uninstall && CommandInfo.Resume == ResumeType.Suspend) {
                    followUpAction = CommandInfo.Action;
                } else if (Display != Display.Full) {
                    followUpAction = CommandInfo.Action;
                }
            }
        } catch (Exception ex) {
            throw new PhaseException(ex);
        } finally {
            // Runs on success, failure and exception, so the UI never waits for a detect result
            // that never arrives.
            NotifyDetectComplete(followUpAction);
        }

        try {
            // Unknown means there is nothing to run automatically. Any other action starts the
            // plan-then-apply chain through PlanAndApply.
            if (followUpAction != LaunchAction.Unknown) {
                PlanAndApply(followUpAction);
            }
        } catch (Exception ex) {
            throw new PhaseException(ex);
        }
    }

    public virtual void OnDetectRelatedBundlePackage(object sender, DetectRelatedBundlePackageEventArgs e) {

    }

    public virtual void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e) {

    }

    public virtual void OnDetectUpdate(object sender, DetectUpdateEventArgs e) {

    }

    public virtual void OnDetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e) {

    }

    public virtual void OnDetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e) {

    }

    public virtual void OnDetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs e) {

    }

    public virtual void OnDetectPackageBegin(object sender, DetectPackageBeginEventArgs e) {

    }

    public virtual void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e) {

    }

    public virtual void OnDetectPatchTarget(object sender, DetectPatchTargetEventArgs e) {

    }

    public virtual void OnDetectCompatibleMsiPackage(object sender, DetectCompatibleMsiPackageEventArgs e) {

    }

    public virtual void OnDetectMsiFeature(object sender, DetectMsiFeatureEventArgs e) {

    }

    /// <summary>
    /// Raises the event only while the UI is shown. Without a UI, OnDetectComplete still starts the
    /// follow-up action itself.
    /// </summary>
    private void NotifyDetectComplete(LaunchAction followupAction) {
        if (ApplicationManager.Instance.IsUiShown) {
            DetectPhaseComplete?.Invoke(this, new DetectPhaseCompleteEventArgs(followupAction));
        }
    }

    // PLAN PHASE
    public event EventHandler<EventArgs> PlanPhaseFailed;

    private void SubscribePlanEvents(IDefaultBootstrapperApplication ba) {
        // Failed or cancelled plans reuse ApplicationManager's apply-completion handler through
        // this event.
        PlanPhaseFailed += ApplicationManager.Instance.OnApplyPhaseComplete;
        ba.PlanBegin += OnPlanBegin;
        ba.PlanComplete += OnPlanComplete;
        ba.PlanPackageBegin += OnPlanPackageBegin;
        ba.PlanPackageComplete += OnPlanPackageComplete;
        ba.PlanRollbackBoundary += OnPlanRollbackBoundary;
        ba.PlanRelatedBundle += OnPlanRelatedBundle;
        ba.PlanRelatedBundleType += OnPlanRelatedBundleType;
        ba.PlanRestoreRelatedBundle += OnPlanRestoreRelatedBundle;
        ba.PlanForwardCompatibleBundle += OnPlanForwardCompatibleBundle;
        ba.PlanCompatibleMsiPackageBegin += OnPlanCompatibleMsiPackageBegin;
        ba.PlanCompatibleMsiPackageComplete += OnPlanCompatibleMsiPackageComplete;
        ba.PlanMsiPackage += OnPlanMsiPackage;
        ba.PlanPatchTarget += OnPlanPatchTarget;
        ba.PlanMsiFeature += OnPlanMsiFeature;
        ba.PlannedPackage += OnPlannedPackage;
        ba.PlannedCompatiblePackage += OnPlannedCompatiblePackage;
    }

    /// <summary>
    /// Mirrors OnApplyBegin. It clears the result and message, and it leaves BaStatus as it is when
    /// planning is cancelled.
    /// </summary>
    public virtual void OnPlanBegin(object sender, PlanBeginEventArgs e) {
        try {
            PhaseResult = 0;
            ErrorMessage = string.Empty;

            if (e.Cancel) {
                return;
            }

            BaStatus = BaStateEnum.Planning;
        } catch (Exception ex) {
            throw new PhaseException(ex);
        }
    }

    /// <summary>
    /// On success, Engine.Apply is called with the main window handle and the method returns, so no
    /// failure handling runs. Applying then continues through OnApplyBegin and OnApplyComplete.
    /// </summary>
    public virtual void OnPlanComplete(object sender, PlanCompleteEventArgs e) {
        try {
            PhaseResult = e.Status;

            // As in OnApplyComplete, an earlier Cancelled status or the user-cancelled code both
            // end as Cancelled rather than Failed.
            if (BaStatus == BaStateEnum.Cancelled || e.Status == ErrorHelper.UserCancelled) {
                BaStatus = BaStateEnum.Cancelled;
            } else if (ErrorHelper.HResultIsFailure(e.Status)) {
                BaStatus = BaStateEnum.Failed;

                // The engine status is turned into readable text. It is kept only if no earlier
                // error message exists.
                var errorMsg = $"Plan failed - {ErrorHelper.HResultToMessage(e.Status)}";
                if (string.IsNullOrEmpty(ErrorMessage)) {
                    ErrorMessage = errorMsg;
                }
            } else {
                Engine.Apply(ApplicationManager.Instance.MainWindowHandle);
                return;
            }

            // With UI, a cancelled or failed plan is routed to the same handler as apply
            // completion so the UI leaves the planning state. Without UI, the session shuts down.
            if (ApplicationManager.Instance.IsUiShown) {
                PlanPhaseFailed?.Invoke(this, EventArgs.Empty);
            } else {
                ApplicationManager.Instance.ShutDown();
            }
        } catch (Exception ex) {
            throw new PhaseException(ex);
        }
    }

    public virtual void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e) {

    }

    public virtual void OnPlanPackageComplete(object sender, PlanPackageCompleteEventArgs e) {

    }

    public virtual void OnPlanCompatibleMsiPackageBegin(object sender, PlanCompatibleMsiPackageBeginEventArgs e) {

    }

    public virtual void OnPlanCompatibleMsiPackageComplete(object sender, PlanCompatibleMsiPackageCompleteEventArgs e) {

    }

    public virtual void OnPlanRollbackBoundary(object sender, PlanRollbackBoundaryEventArgs e) {

    }

    public virtual void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e) {

    }

    public virtual void OnPlanRelatedBundleType(object sender, PlanRelatedBundleTypeEventArgs e) {

    }

    public virtual void OnPlanRestoreRelatedBundle(object sender, PlanRestoreRelatedBundleEventArgs e) {

    }

    public virtual void OnPlanForwardCompatibleBundle(object sender, PlanForwardCompatibleBundleEventArgs e) {

    }

    public virtual void OnPlanMsiPackage(object sender, PlanMsiPackageEventArgs e) {

    }

    public virtual void OnPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e) {

    }

    public virtual void OnPlanPatchTarget(object sender, PlanPatchTargetEventArgs e) {

    }

    public virtual void OnPlannedPackage(object sender, PlannedPackageEventArgs e) {

    }

    public virtual void OnPlannedCompatiblePackage(object sender, PlannedCompatiblePackageEventArgs e) {

    }

    /*
    *
    *   BUNDLE VARIABLES
    *
    */

    // Properties
    public string PartnerCode {
        // Returns an empty string when the engine variable is undefined. The setter stores the
        // value as a literal, unformatted engine string.
        get {
            return Engine.ContainsVariable(_varName_PartnerCode)
                ? Engine.GetVariableString(_varName_PartnerCode) : string.Empty;
        }
        set {
            Engine.SetVariableString(_varName_PartnerCode, value, false);
        }
    }
    /// <summary>
    /// Same pattern as PartnerCode, backed by the RootFolderName engine variable.
    /// </summary>
    public string RootFolderName {
        get {
            return Engine.ContainsVariable(_varName_RootFolderName)
                ? Engine.GetVariableString(_varName_RootFolderName) : string.Empty;
        }
        set {
            Engine.SetVariableString(_varName_RootFolderName, value, false);
        }
    }
    /// <summary>
    /// Same pattern as PartnerCode, backed by the AdInstallerPath engine variable.
    /// </summary>
    public string AdInstallerPath {
        get {
            return Engine.ContainsVariable(_varName_AdInstallerPath)
                ? Engine.GetVariableString(_varName_AdInstallerPath) : string.Empty;
        }
        set {
            Engine.SetVariableString(_varName_AdInstallerPath, value, false);
        }
    }
}
