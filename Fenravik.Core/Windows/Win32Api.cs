using System.Runtime.InteropServices;

namespace Fenravik.Core.Windows;

public static class Win32Api
{
    public static class Shell
    {
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Tells Explorer that file associations changed, so icons and verbs are reloaded.
        /// </summary>
        public static void RefreshExplorer()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
