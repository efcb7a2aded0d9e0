  using System;
  using System.Buffers;
  using System.Windows;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text.Json;
  using System.Threading;
  using System.Threading.Channels;
  using System.Threading.Tasks;
  using System.Windows.Interop;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using ezFinder.Models;
  using ezFinder.Services;
  using ezFinder.ViewModels;
  using ezFinder.Views;
  using Fenravik.Core.Services;
  using Fenravik.Core.Utils;
  using Fenravik.Core.Wpf.Services;
  using Microsoft.VisualBasic.Devices;
  using Drawing = System.Drawing;

  namespace ezFinder.Utils;

  /// <summary>
  /// Static helpers for file icons, image previews, the properties dialog and memory-based page
  /// sizing; all caches are process-wide.
  /// </summary>
  public class FileManager
  {
      /// <summary>
      /// Keyed by lower-cased path plus size bucket, so one path can hold several entries, one per
      /// bucket.
      /// </summary>
      private static readonly ConcurrentDictionary<string, ImageSource> _iconCache = new();
      private static readonly SemaphoreSlim _semaphore = new(4);
      private static readonly string[] ImageExtensions =
    {
      ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp"
  };

      /// <summary>
      /// One Lazy per extension key, so concurrent callers share a single load for each extension.
      /// </summary>
      private static readonly ConcurrentDictionary<string, Lazy<ImageSource?>> _iconCacheLazy = new();



      /// <summary>
      /// Disk cache of per-extension PNGs; it outlives the process, so a stale icon stays until its
      /// file is deleted.
      /// </summary>
      private static readonly string _iconCacheDir = Path.Combine(LocalPaths.AppDataFolderPath, "IconCache");

  
      private static readonly SemaphoreSlim _iconSemaphore = new(16); // 동시에 최대 16 개 스레드

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      public struct SHFILEINFO
      {
          public nint hIcon;
          public int iIcon;
          public uint dwAttributes;

          [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
          public string szDisplayName;

          [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
          public string szTypeName;
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct SHELLEXECUTEINFO
      {
          public int cbSize;
          public uint fMask;
          public IntPtr hwnd;

          [MarshalAs(UnmanagedType.LPTStr)]
          public string lpVerb;

          [MarshalAs(UnmanagedType.LPTStr)]
          public string lpFile;

          [MarshalAs(UnmanagedType.LPTStr)]
          public string lpParameters;

          [MarshalAs(UnmanagedType.LPTStr)]
          public string lpDirectory;

          public int nShow;
          public IntPtr hInstApp;
          public IntPtr lpIDList;

          [MarshalAs(UnmanagedType.LPTStr)]
          public string lpClass;

          public IntPtr hkeyClass;
          public uint dwHotKey;
          public IntPtr hIcon;
          public IntPtr hProcess;
      }

      private const uint SHGFI_ICON = 0x000000100;

      private const uint SHGFI_SMALLICON = 0x000000001;
      private const uint SHGFI_LARGEICON = 0x000000000;
      private const uint SEE_MASK_INVOKEIDLIST = 12;
      private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;


      [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
      public static extern nint SHGetFileInfo(
          string pszPath,
          uint dwFileAttributes,
          ref SHFILEINFO psfi,
          uint cbFileInfo,
          uint uFlags);

      [DllImport("user32.dll", SetLastError = true)]
      private static extern bool DestroyIcon(IntPtr hIcon);

      [DllImport("shell32.dll", CharSet = CharSet.Auto)]
      private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);



      /// <summary>
      /// Returns null when no pixels were produced; a successful result is frozen and cached under
      /// the path and bucket key.
      /// </summary>
      public static async Task<ImageSource?> LoadIconAsync(string path, int preferredSize)
      {
          // Rounds the request up to a fixed size, so nearby sizes share a cache entry; 20 becomes
          // 24.
          int bucket = ChooseBucket(preferredSize);
          string key = MakeCacheKey(path, bucket);

          if (_iconCache.TryGetValue(key, out var cached))
              return cached;

          // Four bytes per Bgra32 pixel, so the 256 bucket needs 262,144 bytes; Rent may hand back
          // a larger array.
          int byteSize = checked(bucket * bucket * 4);
          byte[] buffer = ArrayPool<byte>.Shared.Rent(byteSize);
          int width = 0, height = 0;

          bool ok = false;
          await _semaphore.WaitAsync();
          try
          {
              // The shell's icon for the file, scaled to the bucket; Format32bppArgb lies in memory
              // as Bgra32 with a stride of width * 4.
              using var icon = Drawing.Icon.ExtractAssociatedIcon(path);
              if (icon != null)
              {
                  using var source = icon.ToBitmap();
                  using var bitmap = new Drawing.Bitmap(source, bucket, bucket);
                  var data = bitmap.LockBits(new Drawing.Rectangle(0, 0, bucket, bucket), Drawing.Imaging.ImageLockMode.ReadOnly, Drawing.Imaging.PixelFormat.Format32bppArgb);
                  Marshal.Copy(data.Scan0, buffer, 0, byteSize);
                  bitmap.UnlockBits(data);
                  width = height = bucket;
                  ok = true;
              }
          }
          finally { _semaphore.Release(); }

          // The rented buffer must go back to the pool on every exit path, including this early
          // return.
          if (!ok || width <= 0 || height <= 0)
          {
              ArrayPool<byte>.Shared.Return(buffer);
              return null;
          }

          try
          {
              // The stride is width * 4 for Bgra32, and the buffer must hold at least width *
              // height * 4 bytes.
              var bitmapSource = BitmapSource.Create(
                  width, height, 96, 96,
                  PixelFormats.Bgra32,
                  null,
                  buffer,
                  width * 4);
              // Freezing makes the bitmap usable from threads other than the one that created it,
              // which the shared cache relies on.
              bitmapSource.Freeze();

              _iconCache[key] = bitmapSource;
              return bitmapSource;
          }
          finally
          {
              ArrayPool<byte>.Shared.Return(buffer);
          }
      }


      /// <summary>
      /// Requests above 256 are clamped to 256, and zero or negative requests map to 16.
      /// </summary>
      private static int ChooseBucket(int preferred)
      {
          
          foreach (var b in new[] { 16, 24, 32, 48, 64, 96, 128, 256 })
              if (preferred <= b) return b;
          return 256;
      }

      /// <summary>
      /// Lower-casing makes keys case-insensitive, matching Windows paths that differ only in case.
      /// </summary>
      private static string MakeCacheKey(string path, int bucket)
          => $"{path.ToLowerInvariant()}|{bucket}";

      /// <summary>
      /// 제공된 shell32.dll에서 폴더 아이콘 를 로드
      /// </summary>
      public static ImageSource GetFolderIconImageSource()
      {
          return GetIconFromShell("shell32.dll", 4);  // index 4 는 폴더 아이콘
      }

      /// <summary>
      /// (선택) 기본 파일 아이콘 를 로드하고 싶다면
      /// </summary>
      public static ImageSource GetDefaultFileIconImageSource()
      {
          return GetIconFromShell("shell32.dll", 1);  // index 1 는 기본 문서 아이콘
      }

      /// <summary>
      /// 제공된 DLL의 지정된 인덱스 아이콘을 ImageSource 변환
      /// </summary>
      private static ImageSource GetIconFromShell(string dll, int index)
      {
          // The icon at that index inside a system DLL; ExtractAssociatedIcon would take the
          // file's own icon only, and a "path,index" string names no file.
          var path = $"{Environment.SystemDirectory}\\{dll}";
          using var icon = Drawing.Icon.ExtractIcon(path, index)!;
          return Imaging.CreateBitmapSourceFromHIcon(
              icon.Handle,
              Int32Rect.Empty,
              BitmapSizeOptions.FromEmptyOptions());
      }




      public static bool IsImageFile(string path)
      {
          var ext = Path.GetExtension(path).ToLowerInvariant();
          // Only the extensions listed in ImageExtensions count; the match is case-insensitive and
          // a path without an extension is never an image.
          return ImageExtensions.Contains(ext);
      }

      /// <summary>
      /// 이미지 파일의 경우 전체 이미지를, 그 외에는 확장자 기반 아이콘을 반환
      /// </summary>
      public static ImageSource GetFilePreview(string fullPath, int targetSizePx = 256)
      {
          // Missing or blank paths fall back to a shell icon instead of throwing.
          if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath))
              // 파일 없으면 폴더 아이콘 혹은 빈 아이콘
              return GetShellIcon(fullPath, targetSizePx);

          var ext = Path.GetExtension(fullPath).ToLowerInvariant();
          if (!ImageExtensions.Contains(ext))
              // 이미지가 아니면 그냥 확장자 아이콘
              return GetShellIcon(fullPath, targetSizePx);

          try
          {
              using var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
              // 메타데이터 읽기용 decoder
              var decoder = BitmapDecoder.Create(fs,
                  BitmapCreateOptions.DelayCreation,
                  BitmapCacheOption.None);
              // Only the first frame's size is read, so for a GIF only the first frame's size
              // decides the scaling.
              int origW = decoder.Frames[0].PixelWidth;
              int origH = decoder.Frames[0].PixelHeight;

              // 다운샘플 여부
              int maxSide = Math.Max(origW, origH);
              // The decoder above consumed the stream, so it is rewound before BitmapImage reads
              // it again.
              fs.Position = 0;
              var bmp = new BitmapImage();
              bmp.BeginInit();
              // OnLoad decodes the whole image during EndInit, so the image no longer needs the
              // stream once the using block closes it.
              bmp.CacheOption = BitmapCacheOption.OnLoad;
              bmp.StreamSource = fs;
              // Only the longer side is set, so the other follows the aspect ratio; a 1024x512
              // image at 256 decodes to 256x128, a 512x1024 one to 128x256.
              if (maxSide > targetSizePx && origW >= origH)
                  bmp.DecodePixelWidth = targetSizePx;
              else if (maxSide > targetSizePx)
                  bmp.DecodePixelHeight = targetSizePx;
              bmp.EndInit();
              bmp.Freeze();
              return bmp;
          }
          catch
          {
              // 실패하면 shell 아이콘으로 폴백
              return GetShellIcon(fullPath, targetSizePx);
          }
      }

      public static ImageSource? GetShellIconAuto(string path, int targetSizePx)
      {
          // 1) bucket 선택
          int[] buckets = { 16, 32, 48, 256 };
          // Picks the largest bucket not above the target, or 32 if the target is below 16; a
          // target of 100 gives 48.
          int bucket = buckets
              .Where(b => b <= targetSizePx)
              .DefaultIfEmpty(32)
              .Max();

          // 2) 네이티브 해상도로 가져오기
          return GetShellIcon_NoScale(path, bucket);
      }

      public static ImageSource? GetShellIcon_NoScale(string path, int bucket)
      {
          try
          {
              var shinfo = new SHFILEINFO();
              bool exists = File.Exists(path) || Directory.Exists(path);

              // SHGFI_USEFILEATTRIBUTES is used only when the path does not exist, so the icon
              // then comes from the extension and attributes alone.
              uint baseFlags = SHGFI_ICON
                             | (exists ? 0u : SHGFI_USEFILEATTRIBUTES)
                             | (bucket <= 32 ? SHGFI_SMALLICON : SHGFI_LARGEICON);
              uint fileAttr = Directory.Exists(path)
                              ? 0x00000010u  // FILE_ATTRIBUTE_DIRECTORY
                              : 0x00000080u; // FILE_ATTRIBUTE_NORMAL

              SHGetFileInfo(path, fileAttr, ref shinfo,
                            (uint)Marshal.SizeOf(shinfo), baseFlags);

              if (shinfo.hIcon != IntPtr.Zero)
              {
                  // 시스템 네이티브 크기로 복사
                  var src = Imaging.CreateBitmapSourceFromHIcon(
                      shinfo.hIcon,
                      Int32Rect.Empty,
                      BitmapSizeOptions.FromEmptyOptions());
                  // SHGetFileInfo hands over an icon handle that must be destroyed after it is
                  // copied, or the handle leaks.
                  DestroyIcon(shinfo.hIcon);
                  src.Freeze();
                  return src;
              }
          }
          catch { }
          return null;
      }







      /// <summary>
      /// 파일/폴더 경로를 받아, size×size 픽셀 아이콘을 반환합니다.
      /// 16×16 가 필요하면 (path, 16), 32×32 가 필요하면 (path, 32) 로 호출하세요.
      /// </summary>
      public static ImageSource? GetShellIcon(string path, int size)
      {
          try
          {
              SHFILEINFO shinfo = new SHFILEINFO();

              // 1) 큰 아이콘(32×32) 요청 or 작은 아이콘(16×16) 요청 플래그
              // 2) 폴더/파일 판단
              uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (size <= 32 ? SHGFI_SMALLICON : 0);
              uint fileAttributes = Directory.Exists(path)
                                    ? 0x00000010u  // FILE_ATTRIBUTE_DIRECTORY
                                    : 0x00000080u;  // FILE_ATTRIBUTE_NORMAL

              SHGetFileInfo(path, fileAttributes, ref shinfo,
                            (uint)Marshal.SizeOf<SHFILEINFO>(shinfo), flags);

              if (shinfo.hIcon != IntPtr.Zero)
              {
                  // The copy is scaled to size×size from the native 16 or 32 pixel icon.
                  var src = Imaging.CreateBitmapSourceFromHIcon(
                              shinfo.hIcon,
                              Int32Rect.Empty,
                              BitmapSizeOptions.FromWidthAndHeight(size, size));
                  DestroyIcon(shinfo.hIcon);

                  return src;
              }
          }
          catch
          {
              // 에러가 나면 null 반환
          }
          return null;
      }



      /// <summary>
      /// Icons are cached per extension, so every file with the same extension gets the icon of the
      /// first file requested.
      /// </summary>
      public static async Task<ImageSource?> GetCachedIconAsync(string fullPath)
      {
          string ext = NormalizeExt(fullPath);

          // 간단히: 확장자별 Lazy 가 이미 존재하면 꺼내고, 없으면 새로 생성
          var lazyIcon = _iconCacheLazy.GetOrAdd(ext, e =>
              new Lazy<ImageSource?>(() =>
              {
                  // The disk cache is checked before the worker, so only the first use of an
                  // extension, ever, goes to the worker.
                  var cachedImg = TryLoadFromDisk(e);
                  if (cachedImg != null)
                      return cachedImg;

                  // This is a blocking wait, but it runs inside Task.Run below, so it does not
                  // block the UI thread.
                  _iconSemaphore.Wait();
                  try
                  {
                      ImageSource? img = WorkerCmd.RequestFileIcon(fullPath, 32);

                      // A null result is not saved to disk, but the Lazy still keeps it, so the
                      // extension stays null for the rest of the process.
                      SaveToDisk(e, img);
                      return img;
                  }
                  finally
                  {
                      _iconSemaphore.Release();
                  }
              }));

          // 실제 파일 아이콘 로딩은 “백그라운드 스레드”에서 하도록 Task.Run 으로 유도
          return await Task.Run(() => lazyIcon.Value);
      }

      /// <summary>
      /// 여러 “MftRecordViewModel” 을 묶어서 한 번에 처리하도록 함.
      /// records: 사용자가 현재 화면에 보여준 페이지(ex. 상위 100개)만 들어온다.
      /// </summary>
      public static async Task LoadIconsBatchAsync(List<MftRecordViewModel> records)
      {
          // One batched request for the whole page, instead of one worker round trip per record.
          var paths = records.Select(r => r.FullPath).ToList();
          // (1) Worker 한테 미리 “모든 확장자 + 폴더” 한 번에 보내기
          var resultList = await Task.Run(() => WorkerCmd.RequestFileIconsBatch(paths, 32));

          // (2) 리턴된 List<(path, ImageSource?)> 에 대해서 ViewModel 에 바인딩
          foreach (var (path, img) in resultList)
          {
              // When paths repeat, only the first matching record receives the icon.
              var target = records.FirstOrDefault(r => r.FullPath == path);
              if (target != null)
                  target.Icon = img;
          }
      }

      public static string NormalizeExt(string fullPath)
      {
          // Directories share one "folder" key, whatever their names are.
          if (Directory.Exists(fullPath))
              return "folder";

          var ext = Path.GetExtension(fullPath)?.Trim().ToLowerInvariant();
          if (string.IsNullOrEmpty(ext))
              return "noext";

          return ext.TrimStart('.');
      }

      public static ImageSource? TryLoadFromDisk(string ext)
      {
          try
          {
              // The name is built from the extension key without a dot, so "png" is stored as
              // png.png and "noext" as noext.png.
              var filePath = Path.Combine(_iconCacheDir, ext.TrimStart('.') + ".png");
              if (!File.Exists(filePath))
                  return null;

              using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
              // OnLoad reads the pixels before the stream is disposed at the end of the using
              // block.
              var decoder = new PngBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
              var frame = decoder.Frames[0];
              frame.Freeze();
              return frame;
          }
          catch
          {
              return null;
          }
      }
      public static void SaveToDisk(string ext, ImageSource icon)
      {
          try
          {
              var bmp = icon as BitmapSource;
              // Only non-empty BitmapSource values are saved; any other ImageSource is skipped
              // silently.
              if (bmp == null || bmp.PixelWidth == 0 || bmp.PixelHeight == 0)
                  return;

              if (!Directory.Exists(_iconCacheDir))
                  Directory.CreateDirectory(_iconCacheDir);

              // FileMode.Create overwrites any existing file, so the most recent save wins.
              var filePath = Path.Combine(_iconCacheDir, ext + ".png");

              // 비동기로 저장하면 더 빠를 수 있지만, 우선 동기로 처리
              using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
              var encoder = new PngBitmapEncoder();
              encoder.Frames.Add(BitmapFrame.Create(bmp));
              encoder.Save(fs);
          }
          catch
          {
          }
      }



      public static void ShowFileProperties(string filePath)
      {
          SHELLEXECUTEINFO shellInfo = new SHELLEXECUTEINFO();
          // cbSize must match the marshaled size of the struct, or ShellExecuteEx rejects the
          // call.
          shellInfo.cbSize = Marshal.SizeOf(shellInfo);
          shellInfo.lpVerb = "properties";
          shellInfo.lpFile = filePath;
          shellInfo.nShow = 5; // SW_SHOW
          // INVOKEIDLIST is needed for the "properties" verb to open the shell dialog.
          shellInfo.fMask = SEE_MASK_INVOKEIDLIST;

          if (!ShellExecuteEx(ref shellInfo))
          {
              var customMessageBox = new CustomMessageBox()
              {
                  MsgTitle = CoreLanguageManager.Instance.GetLocalizedString("Msg_Fail"),
                  MsgContent = "파일 속성 창을 열 수 없습니다",
                  ShowCancelButton = true,
              };
              customMessageBox.ShowDialog();
          }

      }

      /// <summary>
      /// 물리 메모리(바이트 단위) 용량을 기반으로 페이지 단위(pageSize) 계산.
      /// 예: 16GB 이상이면 100,000~150,000 개, 8GB 이상이면 75,000 개, 4GB 이상이면 40,000 으로 분기.
      /// </summary>
      public static int GetSafePageSize()
      {
          // 가상 스크롤 기본 페이지 크기 (폴백 값)
          try
          {
              // 1. ComputerInfo 객체를 통해 TotalPhysicalMemory(바이트 단위) 값 읽기
              ulong totalPhysicalBytes = GetTotalPhysicalMemoryBytes();
              var cpuCores = Environment.ProcessorCount; // 논리 코어 수

              // 2. 계산(바이트 -> GiB 단위)
              const ulong GiB = 1024UL * 1024 * 1024;

              // 3. 조건에 따른 pageSize 결정
              if (totalPhysicalBytes < 2 * GiB)
              {
                  // 2GB 미만
                  return 10_000; // 또는 5,000 등 보수적인 값
              }
              else if (totalPhysicalBytes < 4 * GiB)
              {
                  // 2GB ~ 4GB 미만
                  return 20_000;
              }
              else if (totalPhysicalBytes < 8 * GiB)
              {
                  // 4GB ~ 8GB 미만
                  return 40_000; // 8GB 미만이라도 CPU가 넉넉하면 50_000까지 조정 가능
              }
              else if (totalPhysicalBytes < 16 * GiB)
              {
                  // 8GB ~ 16GB 미만
                  return 75_000;
              }
              else
              {
                  // 16GB 이상
                  return cpuCores >= 8 ? 150_000 : 100_000; // 코어 수가 넉넉하면 150_000, 그렇지 않으면 100_000
              }
          }
          catch
          {
              // 메모리 정보 조회 실패 시 기본값
              return 50_000;
          }
      }

      /// <summary>
      /// Microsoft.VisualBasic.Devices.ComputerInfo 클래스를 사용하여
      /// 물리 메모리(바이트 단위)를 얻어옴
      /// </summary>
      private static ulong GetTotalPhysicalMemoryBytes()
      {
          var computerInfo = new ComputerInfo();
          return computerInfo.TotalPhysicalMemory;
      }
  }
