/*
 * Runs the application's startup and shutdown as a single-instance tray program. A named mutex
 * decides whether this process is the first instance. A later instance broadcasts a registered
 * window message, writes "ShowMain" to a named pipe and exits. The first instance sets up
 * languages and checks WorkerCmd. It wires WorkerEvent callbacks to the splash window and
 * MainViewModel, may run a full drive indexing behind a modal splash, then creates the tray icon,
 * the main window and the keyboard hook. OnExit disposes those pieces and releases the mutex.
 */
using H.NotifyIcon;
using Microsoft.Win32.SafeHandles;
using Fenravik.Core;
using Fenravik.Core.Enums;
using Fenravik.Core.Services;
using Fenravik.Core.Utils;
using Fenravik.Core.Wpf.Enums;
using Fenravik.Core.Wpf.Services;
using ezFinder.Models;
using ezFinder.Native;
using ezFinder.Services;
using ezFinder.Utils;
using ezFinder.ViewModels;
using ezFinder.Views;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Data.Sqlite;
using System.Runtime.InteropServices;

namespace ezFinder
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held from OnStartup until OnExit; the name it is created with is what lets a second
        /// process detect the first.
        /// </summary>
        private static Mutex? _appMutex;
        private WorkerEvent? _workerEvent;
        private SplashWindow? _splash;
        public static MainWindow? MainWindowInstance { get; private set; }
        /// <summary>
        /// RegisterWindowMessage returns the same id to every process that registers the same
        /// string, so the broadcast from a second instance is understood by the first.
        /// </summary>
        public static uint WM_BRINGTOFRONT;
        public static string MUTEX_NAME;
        public static string NAMEDPIPE_NAME;
        protected override void OnStartup(StartupEventArgs e)
        {
            // Under the default OnLastWindowClose, closing the CustomMessageBox or the
            // SplashWindow (the only windows at that point) would end the application; startup
            // therefore runs in explicit mode and switches back at the end.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            base.OnStartup(e);

            WM_BRINGTOFRONT = Win32Helpers.RegisterWindowMessage("ezFinder.BRING_TO_FRONT");
            MUTEX_NAME = "ezFinder.MUTEX";
            NAMEDPIPE_NAME = "ezFinder.NAMED_PIPE";
            // initiallyOwned is true, but when the name already exists isFirstInstance comes back
            // false and this process does not own the mutex.
            _appMutex = new Mutex(true, MUTEX_NAME, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                // A second instance shows no window: it posts the broadcast, writes to the pipe,
                // and shuts down.
                Win32Helpers.PostMessage((IntPtr)Win32Helpers.HWND_BROADCAST, WM_BRINGTOFRONT, IntPtr.Zero, IntPtr.Zero);
                SendShowWindowMessage();
                Shutdown();
                return;
            }
            Win32Helpers.InitListenMessage();
            LanguageManager.InitLanguage();
            SettingModel setting = SettingManager.Instance.Setting;
            LanguageManager.MigrationLanguage(setting.Language);
            LanguageManager.LocalLanguage(setting.Language);
            LanguageManager.InitLoginLanguage(setting.Language, CoreThemeEnum.Light);
            bool isAvailable = true;
            //檢查Worker是否可用
            if (!WorkerCmd.EnsureOnline(totalTimeoutMs: 600, hardCapMs: 5000, stepMs: 250))
            {
                //無法使用Worker
                isAvailable = false;
                var box = new CustomMessageBox
                {
                    MsgTitle = CoreLanguageManager.Instance.GetLocalizedString("Msg_Fail"),
                    MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Service_Fail"),
                    ShowCancelButton = false,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                box.ShowDialog();
            }
            // When EnsureOnline fails, startup continues with isAvailable false: the view model
            // gets the flag and LoadDataBase runs without a DB path or worker events.
            var mainVM = new MainViewModel(isAvailable);
            MainWindow mainWindow;
            if (isAvailable)
            {
                //先確保資料夾存在
                Directory.CreateDirectory(LocalPaths.AppDataFolderPath);
                // The folder is created first so the path handed to SetDBPath exists.
                WorkerCmd.SetDBPath(Path.Combine(LocalPaths.AppDataFolderPath, $"{EnvConfig.ProgramName}.db"));
                _workerEvent = new WorkerEvent(this.Dispatcher);
                // The handlers use _splash?. so events with no splash open do nothing, and
                // completion or failure clears the field so later events never touch a closed
                // window.
                _workerEvent.IndexingProgressChanged += (phase, percent, drive) =>
                {
                    _splash?.UpdateProgress(phase, percent, drive);
                };
                _workerEvent.IndexingCompleted += () =>
                {
                    _splash?.CloseSuccess();
                    _splash = null;
                };

                _workerEvent.IndexingFailed += () =>
                {
                    _splash?.CloseFail();
                    _splash = null;
                };
                _workerEvent.MigrationEventReceived += (phase, value) =>
                {
                    // Dispatcher.Invoke runs the view-model call on the UI thread and blocks the
                    // raising thread until it returns.
                    Dispatcher.Invoke(() => mainVM.MigrationStatus(phase, value));
                };
                _workerEvent.FullScanEventReceived += (driveLetter, volumeGuid) =>
                {
                    Dispatcher.Invoke(() => mainVM.FullScan(driveLetter, volumeGuid));
                };
                WorkerCmd.TryGetDBHealthCheck(out bool hasDB, out bool shouldRefresh, out bool needMigration, timeoutMs: 1500);
                // A splash is needed only when there is no database or a refresh is flagged; for
                // example hasDB true and shouldRefresh false skips indexing entirely.
                if (!hasDB || shouldRefresh)
                {
                    // The splash blocks modally while InitAllDrives runs on the thread pool, and
                    // its cancel callback calls CancelInitAllDrives. Any DialogResult other than
                    // true ends the application, which explicit mode requires to be done by hand.
                    _splash = new SplashWindow(() => WorkerCmd.CancelInitAllDrives());
                    _ = Task.Run(WorkerCmd.InitAllDrives);
                    bool ok = _splash.ShowDialog() == true;
                    if (!ok)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
                if (needMigration)
                {
                    mainVM.isMigrationing = true;
                }
                // While a migration is pending the database is not loaded here; MigrationStatus
                // events reach the view model instead.
                if (!mainVM.isMigrationing)
                {
                    mainVM.LoadDataBase();
                }
            }
            else
            {
                mainVM.LoadDataBase();
            }
            // An icon kept in resources is never loaded, so it is created here to appear in the
            // notification area.
            ((TaskbarIcon)FindResource("AppTaskbarIcon")).ForceCreate(false);
            mainWindow = new MainWindow { DataContext = mainVM };
            MainWindowInstance = mainWindow;
            MainWindow = mainWindow;
            // Creates the native handle without showing the window, so it exists even when started
            // hidden.
            _ = new WindowInteropHelper(mainWindow).EnsureHandle();
            // With /startup or /auto the window stays hidden behind the tray icon and no Activate
            // event is logged.
            if (!e.Args.Contains("/startup") && !e.Args.Contains("/auto"))
            {
                _ = LogHelper.LoggingAsync(EventTypeEnum.Activate, EventNameEnum.Program);
                mainWindow.Show();
                mainWindow.BringToFront();
            }
            ShortcutKeyHook.InitHook();
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposes the worker events, keyboard hook and tray icon before the mutex is
            // released.
            _workerEvent?.Dispose();
            ShortcutKeyHook.DisposeGlobal();
            if (TryFindResource("AppTaskbarIcon") is TaskbarIcon tray)
            {
                tray.Visibility = Visibility.Hidden;
                tray.Dispose();
            }
            // In a second instance the mutex was never owned, so ReleaseMutex throws and the empty
            // catch swallows it before Dispose.
            if (_appMutex is { SafeWaitHandle: { } h } && !h.IsClosed)
            {
                try { _appMutex.ReleaseMutex(); } catch { }
                _appMutex.Dispose();
            }
            base.OnExit(e);
        }
        public void SendShowWindowMessage()
        {
            try
            {
                using var pipeClient = new NamedPipeClientStream(NAMEDPIPE_NAME);
                // Connect throws after 4000 ms if no server is listening; every exception is
                // ignored, so a second instance still exits.
                pipeClient.Connect(4000); // 最多等 4 秒

                using var writer = new StreamWriter(pipeClient);
                // Plain text with no terminator; disposing the writer and client closes the pipe,
                // ending the message.
                writer.Write("ShowMain");
                writer.Flush();
            }
            catch (Exception)
            {
                // 管道不存在或連線失敗 -> 不做事
            }
        }
        private void Tray_Double_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
        }

        private void Tray_Open_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
        }

        private void Tray_Close_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown leads to OnExit, which does the cleanup.
            Current.Shutdown();
        }

        private void ShowMainWindow()
        {
            // Invoke lets this run from any thread; if the main window is missing or of another
            // type, a new MainWindow is created and registered before being brought forward.
            Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is not MainWindow w)
                {
                    w = new MainWindow();
                    Application.Current.MainWindow = w;
                }
                w.BringToFront();
            });
        }
    }
}
