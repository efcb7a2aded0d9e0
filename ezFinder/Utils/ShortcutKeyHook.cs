  /*
   * Installs a system-wide low-level keyboard hook that watches one key picked in settings (Tab,
   * Ctrl or Alt) and treats two presses within 400 ms as the shortcut. On a match it brings the
   * main window to the front, or starts the app's executable when no MainWindow is present, then
   * logs the use and makes the tray icon visible. One static instance exists at a time, and it is
   * replaced or removed under a lock.
   */
  using ezFinder.Views;
  using H.NotifyIcon;
  using Fenravik.Core.Enums;
  using Fenravik.Core.Models.Request.MetaData;
  using Fenravik.Core.Services;
  using Fenravik.Core.Utils;
  using ezFinder.Models;
  using ezFinder.Native;
  using ezFinder.Services;
  using System;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Windows;
  using static ezFinder.Native.Win32Helpers;
  using Keys = System.Windows.Forms.Keys;

  namespace ezFinder.Utils;

  // ③ 더블탭 감지 래퍼
  public sealed class ShortcutKeyHook : IDisposable
  {
      private static ShortcutKeyHook _instance;
      private static readonly object _lock = new();

      /// <summary>
      /// Held in a field for the hook's lifetime so that the delegate passed to native code isn't
      /// collected while Windows can still call it.
      /// </summary>
      private readonly LowLevelKeyboardProc _proc;
      private nint _hookId = IntPtr.Zero;
      private bool _disposed;
      /// <summary>
      /// Set on the first key-down and cleared on key-up, so autorepeat while the key is held
      /// counts as one press; left and right Ctrl or Alt share this flag.
      /// </summary>
      private bool _isKeyDown;

      private readonly Stopwatch _sw = new();
      private readonly TimeSpan _threshold = TimeSpan.FromMilliseconds(400);
      private ShortcutMode _mode;

      private ShortcutKeyHook(ShortcutMode mode)
      {
          _mode = mode;
          _proc = HookCallback;
          // The callback is delivered on the thread that installs the hook, so that thread needs a
          // message loop for the hook to run.
          _hookId = SetWindowsHookEx(WH_KEYBOARD_LL, _proc, IntPtr.Zero, 0);
          if (_hookId == IntPtr.Zero)
              throw new InvalidOperationException("키보드 훅 설치 실패");
      }

      /// <summary>
      /// 설정의 단축키 값을 불러와 훅 초기화
      /// </summary>

      public static void InitHook()
      {
          lock (_lock)
          {
              _instance?.Dispose();
              // The first saved shortcut's mode is used; when no shortcuts are saved, it falls
              // back to double Alt.
              var chosen = SettingManager.Instance.Setting.Shortcuts.FirstOrDefault()?.ShortcutMode ?? ShortcutMode.AltAlt;
              _instance = new ShortcutKeyHook(chosen);
          }
      }

      /// <summary>
      /// EzFinder 훅 (InitHook)으로 넘어간 상태에서, SettingWindow에서 ShortcutMode를 변경한 이후 호출합니다.
      /// 기존 훅을 해제하고, 다시 InitHook()을 실행해 새 옵션(변경된 단축키)을 반영
      /// </summary>
      public static void ReinitHook()
      {
          lock (_lock)
          {
              _instance?.Dispose();

              _instance = null;

              InitHook();
          }
      }

      public void Dispose()
      {
          if (_disposed) return;
          _disposed = true;
          if (_hookId != IntPtr.Zero)
          {
              UnhookWindowsHookEx(_hookId);
              _hookId = IntPtr.Zero;
          }
          
      }

      public static void DisposeGlobal()
      {
          lock (_lock)
          {
              _instance?.Dispose();
              _instance = null;
          }
      }

      // ★ 실제 HookCallback
      private IntPtr HookCallback(int nCode, nint wParam, nint lParam)
      {
          if (nCode >= 0)
          {
              var data = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
              int vk = data.vkCode;
              if (IsTargetKey(vk))
              {
                  // WM_SYSKEY messages are checked as well, because Alt arrives as a system key.
                  bool keyDown = (wParam == 0x0100 || wParam == 0x0104);  // WM_KEYDOWN or WM_SYSKEYDOWN
                  bool keyUp = (wParam == 0x0101 || wParam == 0x0105);  // WM_KEYUP or WM_SYSKEYUP

                  if (keyDown)
                  {
                      if (!_isKeyDown)
                      {
                          _isKeyDown = true;
                          HandleDoublePress();
                      }
                  }
                  else if (keyUp)
                  {
                      _isKeyDown = false;
                  }
              }
          }
          // Every key, matched or not, is passed on, so the hook never swallows input meant for
          // other applications.
          return CallNextHookEx(_hookId, nCode, wParam, lParam);
      }

      private bool IsTargetKey(int vkCode)
      {
          switch (_mode)
          {
              case ShortcutMode.TabTab: return vkCode == (int)Keys.Tab;
              case ShortcutMode.CtrlCtrl: return vkCode == (int)Keys.LControlKey || vkCode == (int)Keys.RControlKey;
              case ShortcutMode.AltAlt: return vkCode == (int)Keys.LMenu || vkCode == (int)Keys.RMenu;
              default:
                  return false;
          }
      }

      /// <summary>
      /// Trace: the first press starts the stopwatch. A second press at 250 ms resets it and fires
      /// the shortcut. A second press at 600 ms instead restarts it, so that press becomes the
      /// first of a new pair. After firing, the stopwatch is stopped, so a third quick press starts
      /// a fresh pair rather than firing again.
      /// </summary>
      private void HandleDoublePress()
      {
          if (!_sw.IsRunning)
          {
              _sw.Restart();
              return;
          }

          if (_sw.Elapsed <= _threshold)
          {
              _sw.Reset();
              HandleShortcutTriggered();
              return;
          }

          _sw.Restart();
      }

      private void HandleShortcutTriggered()
      {
          // Invoke runs the window work on the UI thread and blocks the hook callback until that
          // work finishes.
          Application.Current.Dispatcher.Invoke(() =>
          {
              if (Application.Current.MainWindow is MainWindow mw)
                  mw.BringToFront();
              else
              {
                  var processInfo = new ProcessStartInfo
                  {
                      FileName = LocalPaths.ExePath,
                      UseShellExecute = true
                  };

                  Process.Start(processInfo);
              }

              LogHelper.LoggingAsync(EventTypeEnum.Event, EventNameEnum_ezFinder.Use_Shortcut,
                  new MetaDataCoreFeatureEzFinderModel(
                      TriggerSourceEnum.Shortcut));

              var taskIcon = Application.Current.TryFindResource("AppTaskbarIcon") as TaskbarIcon;
              if (taskIcon != null)
                  taskIcon.Visibility = Visibility.Visible;
          });
      }
  }
