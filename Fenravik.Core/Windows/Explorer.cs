using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Fenravik.Core.Windows.Explorer;

public static class FileAssociationHelper
{
    /// <summary>
    /// Associates the extension with the ProgID for the current user, with an optional icon.
    /// </summary>
    public static void SetFTA(string progId, string extension, string? iconPath, bool refreshExplorer)
    {
        using (var ext = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{extension}"))
            ext.SetValue(string.Empty, progId);

        if (iconPath != null)
        {
            using var icon = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{progId}\DefaultIcon");
            icon.SetValue(string.Empty, iconPath);
        }

        if (refreshExplorer)
            Win32Api.Shell.RefreshExplorer();
    }
}

public static class TaskBarHelper
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr LoadLibrary(string fileName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int LoadString(IntPtr instance, uint id, StringBuilder buffer, int bufferSize);

    /// <summary>
    /// Runs the shell verb whose name is shell32's string resource verbId (5386 pins to the
    /// taskbar, 5387 unpins) on the file. Nothing happens when the file or the verb is missing.
    /// </summary>
    public static void SetPinnedApplication(int verbId, string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
                return;

            var name = new StringBuilder(255);
            LoadString(LoadLibrary("shell32.dll"), (uint)verbId, name, name.Capacity);
            var verbName = name.ToString().Replace("&", string.Empty);

            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application")!)!;
            dynamic item = shell.NameSpace(Path.GetDirectoryName(filePath)).ParseName(Path.GetFileName(filePath));
            foreach (dynamic verb in item.Verbs())
            {
                if (((string)verb.Name).Replace("&", string.Empty) == verbName)
                    verb.DoIt();
            }
        }
        catch (Exception)
        {
        }
    }
}
