/*
 * Drives the installer window for a WiX bootstrapper: once detection finishes, it picks one of
 * three flows (update, uninstall or install) and fills three command slots with that flow's begin,
 * execute and completed steps. The engine state that every step reads and changes lives in the
 * BundleManager singleton rather than here. AfterDetect must run first, because until then the
 * command slots are null and BeginApply and AfterApply only log and refresh status. Progress
 * reports come in through ProcessProgressReport and feed the bound Progress and ProcessMessage. Ad
 * settings fetched during detection decide whether an ad installer is downloaded before applying
 * or installed when the user exits.
 */
using Bootstrapper.Enums;
using Bootstrapper.Model;
using Bootstrapper.Service;
using Bootstrapper.Util;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Fenravik.Core;
using Fenravik.Core.Enums;
using Fenravik.Core.Models.Request.MetaData;
using Fenravik.Core.Models.Response;
using Fenravik.Core.Services;
using Fenravik.Core.Utils;
using Fenravik.Core.Windows;
using Fenravik.Core.Windows.Explorer;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using WixToolset.BootstrapperApplicationApi;
using WshShell = IWshRuntimeLibrary.WshShell;
using IWshShortcut = IWshRuntimeLibrary.IWshShortcut;

namespace Bootstrapper.ViewModel
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Created in BeginApply and disposed in AfterApply, so this mutex is held only while the
        /// engine applies.
        /// </summary>
        private MutexHelper _mutex_Program;
        private MutexHelper _mutex_Installer;

        // Settings
        private string? _adInstallUrl;

        [ObservableProperty]
        private string title = EnvConfig.ProgramName + " Installer";

        [ObservableProperty]
        private string programName = EnvConfig.ProgramName;

        /// <summary>
        /// AfterDetect fills this slot with the flow's begin step, and BeginApply invokes it.
        /// </summary>
        [ObservableProperty]
        private IRelayCommand? beginCommand;
        
        /// <summary>
        /// Holds InstallCommand, UninstallCommand or UpdateCommand. AfterDetect runs it itself when
        /// IncludeRun or AutoRun is set.
        /// </summary>
        [ObservableProperty]
        private IRelayCommand? executeCommand;
        
        /// <summary>
        /// AfterApply invokes this after the engine finishes.
        /// </summary>
        [ObservableProperty]
        private IRelayCommand? completedCommand;

        /// <summary>
        /// Reduces the flow to one of Install, Uninstall or UpdateReplace. ExitAsync and
        /// ValidHighVersionInstalled branch on this value.
        /// </summary>
        [ObservableProperty]
        private LaunchAction launchActionForUi;

        [ObservableProperty]
        private bool isDetected = false;

        /// <summary>
        /// The value lives in BundleManager, so the UI sees a change only when
        /// OnPropertyChanged(nameof(BaStatus)) is raised, as AfterDetect, BeginApply and AfterApply
        /// do.
        /// </summary>
        public BaStateEnum BaStatus
        {
            get
            {
                return BundleManager.Instance.BaStatus;
            }
        }

        /// <summary>
        /// Read through from BundleManager with no change notification, as is AutoRun below.
        /// </summary>
        public bool IncludeRun
        {
            get
            {
                return BundleManager.Instance.IncludeRun;
            }
        }

        public bool AutoRun
        {
            get
            {
                return BundleManager.Instance.AutoRun;
            }
        }

        [ObservableProperty]
        private BaErrorTypeEnum errorType;

        /// <summary>
        /// Used when IncludeRun is off: the ad is downloaded before applying. SetAdInstallSetting
        /// never sets both this and ShowAdAgreement_InApplied to true.
        /// </summary>
        [ObservableProperty]
        private bool showAdAgreement;

        /// <summary>
        /// Used when IncludeRun is on: the ad is installed at exit instead of before applying.
        /// </summary>
        [ObservableProperty]
        private bool showAdAgreement_InApplied;

        /// <summary>
        /// Both ad paths require this, and SetAdInstallSetting pre-checks it whenever the agreement
        /// is shown.
        /// </summary>
        [ObservableProperty]
        private bool checkAdAgreement;

        [ObservableProperty]
        private string processMessage = string.Empty;

        [ObservableProperty]
        private int progress = 0;

        public MainViewModel()
        {
            CustomInitialize();
        }

        private void CustomInitialize()
        {

        }

        /// <summary>
        /// Install is chosen only when the related bundle is neither OlderInstalled nor Current, so
        /// any other status except NotInstalled lands here. The run is then marked Failed with
        /// InstalledUpperVersion. Update and uninstall flows are not affected.
        /// </summary>
        private void ValidHighVersionInstalled()
        {
            if (LaunchActionForUi == LaunchAction.Install)
            {
                if (BundleManager.Instance.RelatedBundleStatus != BundleStateEnum.NotInstalled)
                {
                    ErrorType = BaErrorTypeEnum.InstalledUpperVersion;
                    BundleManager.Instance.ChangeBaStatus(BaStateEnum.Failed);
                    // BaStatus lives in BundleManager, so the UI must be told about the change
                    // explicitly.
                    OnPropertyChanged(nameof(BaStatus));
                }
            }
        }

        /// <summary>
        /// The update test comes first, so a Current bundle with an UpdateReplace follow-up action
        /// still takes the update flow. Otherwise, Current or an uninstall action selects
        /// uninstall, and everything else installs.
        /// </summary>
        public void AfterDetect(LaunchAction followupAction)
        {
            try
            {
                BundleManager.Instance.Engine.Log(LogLevel.Standard, nameof(AfterDetect));
                BundleManager.Instance.RootFolderName = EnvConfig.DataRootFolderName;

                if (BundleManager.Instance.RelatedBundleStatus == BundleStateEnum.OlderInstalled || followupAction == LaunchAction.UpdateReplace || followupAction == LaunchAction.UpdateReplaceEmbedded)
                {
                    BeginCommand = BaseBeginUpdateCommand;
                    ExecuteCommand = UpdateCommand;
                    CompletedCommand = BaseAfterUpdateCommand;
                    LaunchActionForUi = LaunchAction.UpdateReplace;
                    // This starts fetching ad settings without AfterDetect waiting for the result.
                    SetAdInstallSetting();
                }
                else if (BundleManager.Instance.RelatedBundleStatus == BundleStateEnum.Current || followupAction == LaunchAction.Uninstall || followupAction == LaunchAction.UnsafeUninstall)
                {
                    BeginCommand = BaseBeginUninstallCommand;
                    ExecuteCommand = UninstallCommand;
                    CompletedCommand = BaseAfterUninstallCommand;
                    LaunchActionForUi = LaunchAction.Uninstall;
                }
                else
                {
                    BeginCommand = BaseBeginInstallCommand;
                    ExecuteCommand = InstallCommand;
                    CompletedCommand = BaseAfterInstallCommand;
                    LaunchActionForUi = LaunchAction.Install;
                    SetAdInstallSetting();
                }

                OnPropertyChanged(nameof(BaStatus));

                IsDetected = true;
                // Must come after the flow is chosen, because it checks LaunchActionForUi.
                ValidHighVersionInstalled();
                // In silent modes the execute command runs at once. ShutDown is requested first
                // for install and uninstall but not for update; under AutoRun, CustomAfterUpdate
                // calls ShutDown itself after a successful update.
                if (BundleManager.Instance.IncludeRun || BundleManager.Instance.AutoRun)
                {
                    if (LaunchActionForUi != LaunchAction.UpdateReplace)
                    {
                        ApplicationManager.Instance.ShutDown();
                    }
                    // Each execute command still checks its Can guard, so after a failed
                    // high-version check (status Failed rather than Waiting) it returns without
                    // planning.
                    ExecuteCommand?.Execute(null);
                }
            }
            catch (Exception e)
            {
                BundleManager.Instance.Engine.Log(LogLevel.Error, $"Error: {e}");
            }
            finally
            {
                // Makes WPF re-query CanExecute now that the command slots may have changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Kills running copies of the program and takes the update mutex before the flow's begin
        /// step runs.
        /// </summary>
        public void BeginApply()
        {
            try
            {
                BundleManager.Instance.Engine.Log(LogLevel.Standard, nameof(BeginApply));
                OnPropertyChanged(nameof(BaStatus));
                ProcessUtil.KillProcess(EnvConfig.ProgramName);
                _mutex_Program = new MutexHelper(MutexHelper.Update);
                BeginCommand?.Execute(null);
            }
            catch (Exception e)
            {
                BundleManager.Instance.Engine.Log(LogLevel.Error, $"{nameof(BeginApply)} Error: {e}");
            }
        }

        public void AfterApply()
        {
            try
            {
                BundleManager.Instance.Engine.Log(LogLevel.Standard, nameof(AfterApply));
                // Copied before the completed command runs, so the bound ErrorType reflects the
                // engine result.
                ErrorType = BundleManager.Instance.ErrorType;

                _mutex_Program?.Dispose();

                OnPropertyChanged(nameof(BaStatus));
                CompletedCommand?.Execute(null);
                Win32Api.Shell.RefreshExplorer();
                // Clears the progress text and bar for the finished run.
                ResetProcess();
            }
            catch (Exception e)
            {
                BundleManager.Instance.Engine.Log(LogLevel.Error, $"{nameof(AfterApply)} Error: {e}");
            }
            finally
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// After a successful install or update, this relaunches the installed program, passing
        /// "/include" when IncludeRun is set, and may then install the ad before shutting down.
        /// After an uninstall it only shuts down.
        /// </summary>
        [RelayCommand]
        private async Task ExitAsync()
        {
            if (LaunchActionForUi != LaunchAction.Uninstall)
            {
                if (BundleManager.Instance.BaStatus == BaStateEnum.Applied)
                {
                    ProcessUtil.StartProcess(LocalPaths.ExePath, BundleManager.Instance.IncludeRun ? "/include" : "");
                    await InstallAdAtExitAsync();
                }
            }
            ApplicationManager.Instance.ShutDown();
        }

        /// <summary>
        /// Planning is allowed only when nothing related is installed and the engine is idle in
        /// Waiting.
        /// </summary>
        private bool CanInstall()
        {
            return BundleManager.Instance.RelatedBundleStatus == BundleStateEnum.NotInstalled && BundleManager.Instance.BaStatus == BaStateEnum.Waiting;
        }

        private void CustomAfterInstall()
        {
            // BA 已經結束就不做
            if (BaStatus != BaStateEnum.Applied)
            {
                return;
            }

            // Only one program name registers file type associations, for ten archive extensions.
            // Each id is the program name plus the extension, so ".7z" gets "<name>.7z".
            if (EnvConfig.ProgramName == "ezZip")
            {
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.001", ".001", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.zip", ".zip", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.7z", ".7z", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.tar", ".tar", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.gz", ".gz", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.bz2", ".bz2", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.tbz2", ".tbz2", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.xz", ".xz", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.txz", ".txz", null, false);
                FileAssociationHelper.SetFTA($"{EnvConfig.ProgramName}.wim", ".wim", null, false);
            }
        }

        [RelayCommand]
        private void Term()
        {
            // The UI culture name becomes the first path segment: en-US gives a URL built from
            // "/en-US" and the terms path.
            string lang = CultureInfo.CurrentUICulture.Name;
            // UseShellExecute lets the system's default handler open the URL.
            Process.Start(new ProcessStartInfo(UrlUtil.GetFrontPageUrl([$"/{lang}", Urls.TermUrl])) { UseShellExecute = true });
        }

        /// <summary>
        /// Install pre-step: reports the client, fires the install log, and downloads the ad
        /// installer only when CanDownloadAd allows it. The downloaded path is stored on
        /// BundleManager.
        /// </summary>
        [RelayCommand]
        private async Task BaseBeginInstallAsync()
        {
            await ClientHelper.TryUpdateClientAsync(BundleManager.Instance.BundleVersion, BundleManager.Instance.PartnerCode).ConfigureAwait(false);
            LogHelper.LoggingAsync(EventTypeEnum.Install, EventNameEnum.Install);

            if (this.CanDownloadAd())
            {
                // ShowAdAgreement becomes true only in SetAdInstallSetting, which assigns
                // _adInstallUrl in the same pass.
                BundleManager.Instance.AdInstallerPath = await AdInstallHelper.DownloadAdAsync(_adInstallUrl!).ConfigureAwait(false);
            }
        }

        [RelayCommand]
        private void Install()
        {
            if (!this.CanInstall())
            {
                return;
            }

            BundleManager.Instance.PlanAndApply(LaunchAction.Install);

            CommandManager.InvalidateRequerySuggested();
        }

        [RelayCommand]
        private async Task BaseAfterInstallAsync()
        {
            // Logs the consent choice, the final status name and the engine's error message before
            // the post-install work.
            await LogHelper.LoggingAsync(EventTypeEnum.Install, EventNameEnum.InstallComplete, new MetaDataInstallCompleteModel(this.CheckAdAgreement, this.BaStatus.ToString(), BundleManager.Instance.ErrorMessage)).ConfigureAwait(false);
            CustomAfterInstall();
        }

        /// <summary>
        /// Only a bundle in the Current state can be removed, and only while the engine is Waiting.
        /// </summary>
        private bool CanUninstall()
        {
            return BundleManager.Instance.RelatedBundleStatus == BundleStateEnum.Current && BundleManager.Instance.BaStatus == BaStateEnum.Waiting;
        }

        [RelayCommand]
        private void BaseBeginUninstall()
        {
            // Passes the installed executable path to TaskBarHelper before it is removed.
            TaskBarHelper.SetPinnedApplication(5387, LocalPaths.ExePath);
        }

        [RelayCommand]
        private void Uninstall()
        {
            if (!this.CanUninstall())
            {
                return;
            }

            BundleManager.Instance.PlanAndApply(LaunchAction.Uninstall);

            CommandManager.InvalidateRequerySuggested();
        }

        [RelayCommand]
        private async Task BaseAfterUninstallAsync()
        {
            await LogHelper.LoggingAsync(EventTypeEnum.UnInstall, EventNameEnum.InstallComplete).ConfigureAwait(false);
        }

        private bool CanUpdate()
        {
            // An update requires an OlderInstalled bundle and an idle engine.
            return BundleManager.Instance.RelatedBundleStatus == BundleStateEnum.OlderInstalled && BundleManager.Instance.BaStatus == BaStateEnum.Waiting;
        }

        /// <summary>
        /// Unlike the install pre-step, this kills the program again and does not report the
        /// client. Client reporting happens in BaseAfterUpdateAsync, only on success.
        /// </summary>
        [RelayCommand]
        private async Task BaseBeginUpdateAsync()
        {
            ProcessUtil.KillProcess(EnvConfig.ProgramName);

            if (this.CanDownloadAd())
            {
                BundleManager.Instance.AdInstallerPath = await AdInstallHelper.DownloadAdAsync(_adInstallUrl!).ConfigureAwait(false);
            }
        }

        [RelayCommand]
        private void Update()
        {
            if (!this.CanUpdate())
            {
                return;
            }

            // Planned with LaunchAction.Install, the same as a fresh install. Only the guard and
            // the surrounding begin and after commands differ.
            BundleManager.Instance.PlanAndApply(LaunchAction.Install);

            CommandManager.InvalidateRequerySuggested();
        }

        [RelayCommand]
        private async Task BaseAfterUpdateAsync()
        {
            if (BaStatus == BaStateEnum.Applied)        // 證明更新成功
            {
                await ClientHelper.TryUpdateClientAsync(BundleManager.Instance.BundleVersion, BundleManager.Instance.PartnerCode).ConfigureAwait(false);
            }

            // Logged whether or not the update succeeded, together with the previously installed
            // bundle's version.
            await LogHelper.LoggingAsync(EventTypeEnum.Update, EventNameEnum.InstallComplete, new MetaDataUpdateCompleteModel(BundleManager.Instance.RelatedBundleVersion, false, this.BaStatus.ToString(), BundleManager.Instance.ErrorMessage)).ConfigureAwait(false);
            CustomAfterUpdate();
        }

        /// <summary>
        /// After a successful update, one program name gets its existing shortcuts in five places
        /// repointed to the new executable. Then, under AutoRun, a few programs are restarted with
        /// "/auto" and the app shuts down.
        /// </summary>
        private void CustomAfterUpdate()
        {
            // BA 已經結束就不做
            if (BaStatus != BaStateEnum.Applied)
            {
                return;
            }

            if (EnvConfig.ProgramName == "ezCapture")
            {
                var programFolderPath = LocalPaths.ProgramFolderPath;
                var exePath = LocalPaths.ExePath;

                // If the new install is missing, there is nothing to point shortcuts at, so every
                // shortcut stays as it is.
                if (!Directory.Exists(programFolderPath) || !File.Exists(exePath))
                {
                    return;
                }

                // 工具列
                var windowsTaskBarFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar");
                var windowsTaskBarFilePath = Path.Combine(windowsTaskBarFolderPath, ProgramName + ".lnk");

                if (Directory.Exists(windowsTaskBarFolderPath) && File.Exists(windowsTaskBarFilePath))
                {
                    ChangeShotcutTarget(windowsTaskBarFilePath, exePath, programFolderPath);
                }

                //桌面捷徑
                var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var desktopFilePath = Path.Combine(desktopFolderPath, ProgramName + ".lnk");

                if (Directory.Exists(desktopFolderPath) && File.Exists(desktopFilePath))
                {
                    ChangeShotcutTarget(desktopFilePath, exePath, programFolderPath);
                }

                //公用桌面
                var publicDesktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                var publicDesktopFilePath = Path.Combine(publicDesktopFolderPath, ProgramName + ".lnk");

                if (Directory.Exists(publicDesktopFolderPath) && File.Exists(publicDesktopFilePath))
                {
                    ChangeShotcutTarget(publicDesktopFilePath, exePath, programFolderPath);
                }

                //開始功能表
                var startMenuFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
                var startMenuFilePath = Path.Combine(startMenuFolderPath, ProgramName + ".lnk");

                if (Directory.Exists(startMenuFolderPath) && File.Exists(startMenuFilePath))
                {
                    ChangeShotcutTarget(startMenuFilePath, exePath, programFolderPath);
                }

                //所有使用者開始功能表
                var commonStartMenuFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs");
                var commonStartMenuFilePath = Path.Combine(commonStartMenuFolderPath, ProgramName + ".lnk");

                if (Directory.Exists(commonStartMenuFolderPath) && File.Exists(commonStartMenuFilePath))
                {
                    ChangeShotcutTarget(commonStartMenuFilePath, exePath, programFolderPath);
                }
            }

            // Runs for every program name under AutoRun. Only three names are restarted, but
            // ShutDown is called either way.
            if (BundleManager.Instance.AutoRun)
            {
                if (EnvConfig.ProgramName == "ezMemo" || EnvConfig.ProgramName == "ezCapture" || EnvConfig.ProgramName == "ezFinder")
                {
                    ProcessUtil.StartProcess(LocalPaths.ExePath, "/auto");
                }
                ApplicationManager.Instance.ShutDown();
            }
        }

        /// <summary>
        /// Creates the COM shell object from its CLSID, casts it to WshShell and opens the .lnk.
        /// Only shortcuts whose target contains "x86", such as a path under "Program Files (x86)",
        /// get the new target, working directory, description and icon. Any failure leaves that
        /// shortcut unchanged and does not stop the caller from trying the other locations.
        /// </summary>
        private void ChangeShotcutTarget(string lnkPath, string targetPath, string workingDirectory)
        {
            try
            {
                var shell = (WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))!)!;
                var lnk = (IWshShortcut)shell.CreateShortcut(lnkPath);

                if (!lnk.TargetPath.Contains(@"x86"))
                {
                    return;
                }
                
                lnk.TargetPath = targetPath;
                lnk.WorkingDirectory = workingDirectory;
                lnk.Description = ProgramName;
                // ",0" selects the first icon embedded in the executable.
                lnk.IconLocation = targetPath + ",0";
                lnk.Save();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Progress is always copied, but the message only when it is non-empty, so an empty report
        /// keeps the last text. "Copying files" is shown as "Copying files...".
        /// </summary>
        internal void ProcessProgressReport(ProgressReportModel report)
        {
            Progress = report.Progress;
            if (!string.IsNullOrEmpty(report.Message))
            {
                ProcessMessage = report.Message + "...";
            }
        }

        public void ResetProcess()
        {
            ProcessMessage = string.Empty;
            Progress = 0;
        }

        /// <summary>
        /// Pre-apply path: IncludeRun off, agreement shown and box checked.
        /// </summary>
        private bool CanDownloadAd()
        {
            return !BundleManager.Instance.IncludeRun && this.ShowAdAgreement && this.CheckAdAgreement;
        }

        /// <summary>
        /// Exit-time path: the mirror case, with IncludeRun on.
        /// </summary>
        private bool CanInstallAd_InApplied()
        {
            return BundleManager.Instance.IncludeRun && this.ShowAdAgreement_InApplied && this.CheckAdAgreement;
        }

        /// <summary>
        /// Under AutoRun, or when the response is null, every ad flag keeps its default false, so
        /// neither ad path runs. With Is_show_agreement true and IncludeRun false, the result is
        /// ShowAdAgreement true, ShowAdAgreement_InApplied false and CheckAdAgreement true.
        /// </summary>
        private async void SetAdInstallSetting()
        {
            if (BundleManager.Instance.AutoRun)
            {
                return;
            }

            ResponseGetAdInstallSettingModel? adInstallSetting = await AdInstallHelper.GetAdInstallSettingAsync(null, BundleManager.Instance.BundleVersion, BundleManager.Instance.PartnerCode).ConfigureAwait(false);

            if (adInstallSetting == null)
            {
                return;
            }

            this.ShowAdAgreement = !BundleManager.Instance.IncludeRun && adInstallSetting.Is_show_agreement;
            this.ShowAdAgreement_InApplied = BundleManager.Instance.IncludeRun && adInstallSetting.Is_show_agreement;
            this.CheckAdAgreement = adInstallSetting.Is_show_agreement;
            _adInstallUrl = adInstallSetting.Ad_url;
        }

        /// <summary>
        /// TryClose is requested before the ad install starts. ExitAsync calls ShutDown only after
        /// this task completes.
        /// </summary>
        private async Task InstallAdAtExitAsync()
        {
            if (this.CanInstallAd_InApplied())
            {
                ApplicationManager.Instance.TryClose();
                await AdInstallHelper.InstallAdAsync(_adInstallUrl!).ConfigureAwait(false);
            }
        }
    }
}
