using Bootstrapper.Service;
using Bootstrapper.Util;
using System.Windows.Threading;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.Model;

/// <summary>
/// The application the engine runs. The window, the detect and the message loop run on an STA thread of their
/// own; the exit code is the Win32 form of the last phase's result.
/// </summary>
internal class BootstrapperApp : BootstrapperApplication
{
    public int ExitCode { get; private set; }

    public override void Run(IEngine engine, IBootstrapperCommand command)
    {
        BundleManager.InitInstance(this, engine, command);

        var uiThread = new Thread(() =>
        {
            var dispatcher = Dispatcher.CurrentDispatcher;

            // TryShow, or a run without UI that ends during detect, may shut the dispatcher down before its loop.
            ApplicationManager.Instance.TryShow();
            if (!dispatcher.HasShutdownStarted)
                engine.Detect();
            if (!dispatcher.HasShutdownStarted)
                ApplicationManager.Instance.RunMessageLoop();

            ExitCode = ErrorHelper.HResultToWin32(BundleManager.Instance.PhaseResult);
            engine.Quit(ExitCode);
        });
        uiThread.SetApartmentState(ApartmentState.STA);
        uiThread.Start();
        uiThread.Join();
    }
}
