/*
 * Hosts the installer's WPF window on a single dispatcher thread and relays installer engine
 * callbacks to the view model. TryShow builds the window and, in Full or Passive display, the
 * progress reporter, then RunMessageLoop blocks until the dispatcher is shut down. Engine
 * callbacks forward phase changes to the view model asynchronously, turn a pending cancel request
 * into a cancel result, and fold cache and execute percentages into one overall value. The
 * progress fields are shared across callback threads under _progressLock.
 */
using Bootstrapper.CustomEventArgs;
using Bootstrapper.Model;
using Bootstrapper.View;
using Bootstrapper.ViewModel;
using Fenravik.Core;
using Fenravik.Core.Services;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using WixToolset.BootstrapperApplicationApi;
using static Bootstrapper.Util.CultureHelper;

namespace Bootstrapper.Service
{
    internal class ApplicationManager
    {
        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance once, even if several
        /// threads ask for it at the same time.
        /// </summary>
        private static readonly Lazy<ApplicationManager> _instance = new(() => new ApplicationManager());
        public static ApplicationManager Instance => _instance.Value;
        #endregion

        /// <summary>
        /// These four fields are set by TryShow; the dispatcher-based methods and the phase
        /// callbacks depend on them.
        /// </summary>
        private MainWindow _view;
        private MainViewModel _viewModel;
        private Dispatcher _dispatcher;
        private ResourceDictionary _localizationResource;

        public IProgress<ProgressReportModel> ProgressReporter { get; private set; }
        public IntPtr MainWindowHandle { get; private set; }
        public bool IsUiShown { get; private set; }

        /// <summary>
        /// Written by engine callbacks and read by CalculateProgress, always under _progressLock.
        /// </summary>
        private int _progressStages;
        private int _cacheProgress;
        private int _executeProgress;
        private readonly object _progressLock = new object();

        private ApplicationManager()
        {
        }

        public void TryShow()
        {
            // Only Full and Passive count as shown; Embedded and other modes still get a window
            // but no progress reporter and no visible UI.
            IsUiShown = BundleManager.Instance.Display == Display.Full || BundleManager.Instance.Display == Display.Passive;

            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcher.UnhandledException += Dispatcher_UnhandledException;

            // The culture has to be set before the font and the localization dictionary are chosen
            // below, because both read CurrentUICulture.
            if (!string.IsNullOrEmpty(BundleManager.Instance.LanguageCode))
                CultureInfo.CurrentUICulture = new CultureInfo(BundleManager.Instance.LanguageCode);

            _view = new MainWindow();
            _view.FontFamily = new FontFamily(GetFontFamilyByCurrentUICulture());
            _view.Resources.MergedDictionaries.Add(GetLocalizationResourceDic());

            _view.DataContext = _viewModel = new MainViewModel();

            // Closing the window by any route stops the dispatcher, so RunMessageLoop returns.
            _view.Closed += (sender, e) => _dispatcher.InvokeShutdown();

            // The handle is created even when the window is never shown, so MainWindowHandle is
            // available in silent runs.
            MainWindowHandle = new WindowInteropHelper(_view).EnsureHandle();

            if (!IsUiShown) return;


            // If another installer instance already owns the mutex, this one warns and shuts down
            // without creating ProgressReporter.
            if (!new MutexHelper(MutexHelper.Installer).IsOwner)
            {
                MessageBox.Show(GetLocalizationResourceDic()["Common_NoneExist"] as string, Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                ShutDown();
                return;
            }

            // While ProgressReporter is null, ReportProgress does nothing, so progress is reported
            // only once the UI is shown and the mutex is owned.
            ProgressReporter = new Progress<ProgressReportModel>(r => _viewModel.ProcessProgressReport(r));

            // With AutoRun the window is created but kept hidden.
            if (!BundleManager.Instance.AutoRun)
                _view.Show();
        }

        public void TryClose()
        {
            _view?.Close();
        }


        /// <summary>
        /// The dictionary is built once and cached, so its language is fixed by the culture in
        /// effect at the first call. For example, ja-JP loads Localization.ja-JP.xaml from the
        /// folder named by EnvConfig.ProgramName.
        /// </summary>
        public ResourceDictionary GetLocalizationResourceDic()
        {
            if (_localizationResource == null)
            {
                _localizationResource = new ResourceDictionary
                {
                    Source = new Uri($"/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/Localization/{EnvConfig.ProgramName}/Localization{GetDynamicResourceKeyByCurrentUICulture()}.xaml", UriKind.Relative)
                };
            }

            return _localizationResource;
        }

        #region Dispatcher related methods

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the message loop running; the message is logged
            // only when the UI is shown.
            e.Handled = true;

            if (IsUiShown)
                BundleManager.Instance.Engine.Log(LogLevel.Error, "An error occurred:\r\n" + e.Exception.Message);
        }

        /// <summary>
        /// Call this only after TryShow. Dispatcher.Run blocks until InvokeShutdown is called by
        /// ShutDown or by the window's Closed handler.
        /// </summary>
        public void RunMessageLoop()
        {
            if (_view == null)
                throw new InvalidOperationException("Initialize must be called before the message loop can be started");

            Dispatcher.Run();
        }

        /// <summary>
        /// Dispatches the specified action to the main dispatcher thread.
        /// </summary>
        /// <param name="action">
        /// The action to dispatch.
        /// </param>
        /// <param name="blockUntilComplete">
        /// If <see langword="true"/> the action will be invoked synchronously;
        /// otherwise the action will be invoked asynchronously.
        /// </param>
        public void Dispatch(Action action, bool blockUntilComplete = true)
        {
            if (blockUntilComplete)
            {
                // On the dispatcher thread the action runs in place; from any other thread, Invoke
                // waits until the dispatcher has run it.
                if (_dispatcher.CheckAccess())
                    action();
                else
                    _dispatcher.Invoke(DispatcherPriority.Normal, action);
            }
            else
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public void Hide()
        {
            Dispatch(() =>
            {
                // Closing the window also fires its Closed handler, which shuts down the
                // dispatcher.
                if (IsUiShown)
                    _view.Close();
            });
        }

        public void ShutDown()
        {
            Dispatch(() =>
            {
                if (IsUiShown)
                    _view.Close();

                // The explicit shutdown also covers runs without a shown window, where no Closed
                // event will end the loop.
                _dispatcher.InvokeShutdown();
            });
        }

        public void Refresh()
        {
            // This makes WPF commands re-evaluate CanExecute.
            if (IsUiShown)
                Dispatch(CommandManager.InvalidateRequerySuggested);
        }
        #endregion

        #region Wix related methods

        /// <summary>
        /// The phase callbacks do nothing before TryShow has created the view model. They post
        /// their work without waiting, so the engine thread is not held up by the UI.
        /// </summary>
        public void OnDetectPhaseComplete(object sender, DetectPhaseCompleteEventArgs e)
        {
            if (_viewModel is null)
                return;

            Dispatch(() => _viewModel.AfterDetect(e.FollowupAction), false);
        }
        public void OnApplyPhaseComplete(object sender, EventArgs e)
        {
            if (_viewModel is null)
                return;

            Dispatch(_viewModel.AfterApply, false);
        }
        public void OnApplyPhaseBegin(object sender, EventArgs e)
        {
            if (_viewModel is null)
                return;

            Dispatch(_viewModel.BeginApply, false);
        }

        public void CheckForCancel(object sender, CancellableHResultEventArgs e)
        {
            // A cancel that is already set is left alone; otherwise a pending cancel request from
            // the bundle sets it.
            if (!e.Cancel && BundleManager.Instance.CancelRequested)
                e.Cancel = true;
        }


        public void CheckResult(object sender, ResultEventArgs e)
        {
            // Abort, Error and Cancel results are kept. Any other result, such as Ok, becomes
            // Cancel while a cancel is requested.
            if (e.Result != Result.Abort && e.Result != Result.Error && e.Result != Result.Cancel && BundleManager.Instance.CancelRequested)
                e.Result = Result.Cancel;
        }
        #endregion

        #region Wix.ProgressReport

        public void OnPlanBegin(object sender, PlanBeginEventArgs e)
        {
            try
            {
                var action = BundleManager.Instance.PlannedAction.ToString().ToLower();
                ReportProgress($"Planning {action}");
            }
            catch
            {
                throw;
            }
        }


        public void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            try
            {
                // PhaseCount becomes the divisor in CalculateProgress.
                lock (_progressLock)
                    _progressStages = e.PhaseCount;

                ReportProgress("Applying changes");
            }
            catch
            {
                throw;
            }
        }

        public void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            try
            {
                ReportProgress("Detected Package", e.PackageId);
            }
            catch
            {
                throw;
            }
        }

        public void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            try
            {
                lock (_progressLock)
                    _cacheProgress = e.OverallPercentage;

                ReportProgress("Retrieving", e.PackageOrContainerId);
            }
            catch
            {
                throw;
            }
        }

        public void OnCachePayloadExtractProgress(object sender, CachePayloadExtractProgressEventArgs e)
        {
            try
            {
                lock (_progressLock)
                    _cacheProgress = e.OverallPercentage;

                ReportProgress("Extracting", e.PackageOrContainerId);
            }
            catch
            {
                throw;
            }
        }

        public void OnCacheVerifyProgress(object sender, CacheVerifyProgressEventArgs e)
        {
            try
            {
                lock (_progressLock)
                    _cacheProgress = e.OverallPercentage;

                ReportProgress("Verifying", e.PackageOrContainerId);
            }
            catch
            {
                throw;
            }
        }

        public void OnCacheContainerOrPayloadVerifyProgress(object sender, CacheContainerOrPayloadVerifyProgressEventArgs e)
        {
            try
            {
                lock (_progressLock)
                    _cacheProgress = e.OverallPercentage;

                ReportProgress("Verifying", e.PackageOrContainerId);
            }
            catch
            {
            }
        }

        public void OnCacheComplete(object sender, CacheCompleteEventArgs e)
        {
            try
            {
                // Cache is pinned at 100 so that during execution it counts as a full phase.
                lock (_progressLock)
                    _cacheProgress = 100;

                ReportProgress();
            }
            catch
            {
                throw;
            }
        }

        public void OnApplyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            try
            {
                int overallPercentage;
                lock (_progressLock)
                {
                    _executeProgress = e.OverallPercentage;
                    // Monitor locks are re-entrant, so CalculateProgress can take the same lock
                    // again here.
                    overallPercentage = CalculateProgress();
                }

                ReportProgress(packageId: e.PackageId);

                // In Embedded mode the package and overall percentages are also sent to the parent
                // engine.
                if (BundleManager.Instance.Display == Display.Embedded)
                    BundleManager.Instance.Engine.SendEmbeddedProgress(e.ProgressPercentage, overallPercentage);
            }
            catch
            {
                throw;
            }
        }

        public void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            try
            {
                // Empty strings instead of nulls give the report an empty message, and
                // GetPackageName is still called, with an empty id.
                ReportProgress(string.Empty, string.Empty);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds the cache and execute percentages and divides by the phase count. For example, 2
        /// phases with cache 100 and execute 50 give (100 + 50) / 2 = 75. With 0 phases the result
        /// is 0.
        /// </summary>
        private int CalculateProgress()
        {
            lock (_progressLock)
                return _progressStages > 0 ? (_cacheProgress + _executeProgress) / _progressStages : 0;
        }

        private void ReportProgress(string message = null, string packageId = null)
        {
            if (ProgressReporter is not null)
            {
                var report = new ProgressReportModel
                {
                    Message = message,
                    Progress = CalculateProgress()
                };

                // With a null packageId, PackageName is left unset.
                if (packageId is not null)
                    report.PackageName = BundleManager.Instance.GetPackageName(packageId);

                ProgressReporter.Report(report);
            }
        }

        #endregion
    }
}
