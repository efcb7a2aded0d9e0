using Bootstrapper.Service;
using Bootstrapper.Util;
using System.Runtime.ExceptionServices;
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

        Exception? failure = null;
        var uiThread = new Thread(() =>
        {
            try
            {
                RunUi(engine);
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        uiThread.SetApartmentState(ApartmentState.STA);
        uiThread.Start();
        uiThread.Join();

        // A failure on the UI thread goes to Run's caller, which turns it into the exit code.
        if (failure != null)
            ExceptionDispatchInfo.Capture(failure).Throw();
    }

    private void RunUi(IEngine engine)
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
    }
}
