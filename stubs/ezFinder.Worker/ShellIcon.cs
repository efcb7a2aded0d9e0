// Stand-in for the indexing service's icon requests: the shell's icon for a path (SHGetFileInfo) as
// Bgra32 pixels at the requested size, on Windows; elsewhere, and where the shell has none, no icon.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ezFinder.Worker;

public record IconReply(string Path, int Width, int Height, byte[]? Pixels);

static class ShellIcon
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct SHFILEINFO
    {
        public nint hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern nint SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    [DllImport("user32.dll")]
    static extern bool DestroyIcon(nint hIcon);

    const uint SHGFI_ICON = 0x100, SHGFI_SMALLICON = 0x1;

    public static IconReply Get(string path, int size)
    {
        var info = new SHFILEINFO();
        if (!OperatingSystem.IsWindowsVersionAtLeast(6, 1) || size <= 0
            || SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | (size <= 16 ? SHGFI_SMALLICON : 0)) == 0
            || info.hIcon == 0)
            return new(path, 0, 0, null);
        try
        {
            using var icon = Icon.FromHandle(info.hIcon);
            using var source = icon.ToBitmap();
            using var bitmap = new Bitmap(source, size, size);
            // Format32bppArgb lies in memory as Bgra32, with a stride of size * 4.
            var data = bitmap.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] pixels = new byte[size * size * 4];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(data);
            return new(path, size, size, pixels);
        }
        finally { DestroyIcon(info.hIcon); }
    }
}
