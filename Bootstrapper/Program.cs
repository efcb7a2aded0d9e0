/*
 * Runs the WiX managed bootstrapper application and passes its exit code back as the process
 * result.
 */
using Bootstrapper.Model;
using Bootstrapper.Util;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper;

internal class Program
{
    private static int Main()
    {
        try
        {
            BootstrapperApp bootstrapper = new();
            ManagedBootstrapperApplication.Run(bootstrapper);
            return bootstrapper.ExitCode;
        }
        catch (Exception ex)
        {
            // Any exception escaping Run becomes a Win32 code derived from its HResult.
            return ErrorHelper.HResultToWin32(ex.HResult);
        }
    }
}
