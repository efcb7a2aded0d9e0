/*
 * Win32 interop for the window. It declares the keyboard-hook signatures and runs a background
 * named-pipe server that brings the main window forward on request. It also provides two ways to
 * push a window to the foreground.
 */
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ezFinder.Native
{
    /// <summary>
    /// Signature of a low-level keyboard hook callback; the instance passed to SetWindowsHookEx
    /// must stay referenced while the hook is installed.
    /// </summary>
    public delegate IntPtr LowLevelKeyboardProc(int nCode, nint wParam, nint lParam);

    /// <summary>
    /// Sequential layout so the fields match the native hook structure that lParam points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHOOKSTRUCT
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public IntPtr dwExtraInfo;
    }

    public static class Win32Helpers
    {
        public const int HWND_BROADCAST = 0xFFFF;
        /// <summary>
        /// Hook id for a low-level keyboard hook.
        /// </summary>
        public const int WH_KEYBOARD_LL = 13;
        /// <summary>
        /// ShowWindow command that restores a minimized window before it is raised.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a zero handle came back.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern nint SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(nint hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Serves the pipe that a second instance writes "ShowMain" to, and brings the main window
        /// to the front for each such message.
        /// </summary>
        public static void InitListenMessage()
        {
            // Each loop pass serves one client on a fresh server instance. An IOException such as
            // a broken pipe is ignored and the loop continues; any other exception ends the task
            // and the listening.
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        using var server = new NamedPipeServerStream(App.NAMEDPIPE_NAME, PipeDirection.InOut);
                        await server.WaitForConnectionAsync();
                        using var reader = new StreamReader(server);
                        // ReadToEndAsync returns only after the client closes its end, and the
                        // text must equal "ShowMain" exactly; anything else is ignored.
                        if (await reader.ReadToEndAsync() == "ShowMain")
                            App.MainWindowInstance?.BringToFront();
                    }
                    catch (IOException)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Windows lets only the foreground thread move another window to the front, so this
        /// thread's input is attached to it for the call.
        /// </summary>
        public static void BringToFrontStrong(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            // Passing IntPtr.Zero asks only for the thread id of the foreground window, not its
            // process id.
            uint foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = GetCurrentThreadId();
            // Input is attached only when another thread owns the foreground. If attaching fails,
            // attached stays false and no detach is attempted.
            bool attached = foregroundThread != thisThread && AttachThreadInput(thisThread, foregroundThread, true);
            ShowWindow(hwnd, SW_RESTORE);
            BringWindowToTop(hwnd);
            SetForegroundWindow(hwnd);
            // Detaching restores separate input queues; leaving them attached would keep the two
            // threads' input state shared.
            if (attached)
                AttachThreadInput(thisThread, foregroundThread, false);
        }

        /// <summary>
        /// Activates through WPF, then calls SetForegroundWindow without attaching input, so
        /// Windows may refuse the foreground change where BringToFrontStrong would succeed.
        /// </summary>
        public static void ForceActivate(Window window)
        {
            window.Activate();
            SetForegroundWindow(new WindowInteropHelper(window).Handle);
        }
    }
}
