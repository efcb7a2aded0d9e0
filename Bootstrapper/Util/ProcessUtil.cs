using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace Bootstrapper.Util
{
    public class ProcessUtil
    {
        public static void KillProcess(string processName)
        {
            // kill that process regardless of its PID
            try
            {
                // The name is matched without the ".exe" extension. A process that can't be killed
                // (access denied, already gone) is skipped, so the others are still killed; no
                // exception leaves the call.
                Process[] processesByName = Process.GetProcessesByName(processName);

                foreach (var process in processesByName)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
        }
        public static void StartProcess(string exePath, string? arguments = null)
        {
            try
            {
                // Start the application
                var psi = new ProcessStartInfo(exePath);
                // Shell execution launches the path the way Explorer would.
                psi.UseShellExecute = true;

                // Set the working directory to the directory containing the executable
                psi.WorkingDirectory = Path.GetDirectoryName(exePath);
                psi.Arguments = arguments;

                // Disposing releases only this process handle; the started program keeps running.
                using (Process.Start(psi))
                {
                }
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Under UAC this is true only when the token is elevated.
        /// </summary>
        public static bool IsRunAsAdministrator()
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();

            WindowsPrincipal principal = new(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
