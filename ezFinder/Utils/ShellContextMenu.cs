  /*
   * Shows the Explorer context menu for one file or folder at the mouse cursor and runs whichever
   * command the user picks. Show parses the path into an item ID list and binds to its parent
   * shell folder to get the item's IContextMenu. That menu fills a popup, the popup is tracked
   * with the owner window's handle, and the chosen ID goes back to InvokeCommand.
   */
  using System;
  using System.Runtime.InteropServices;
  using System.Windows;
  using System.Windows.Interop;

  namespace ezFinder.Utils;

  public static class ShellContextMenu
  {
      #region COM interface & constants

      /// <summary>
      /// Without PreserveSig, a failing HRESULT from these methods is thrown as an exception, and
      /// the finally block in Show still cleans up after it.
      /// </summary>
      [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E4-0000-0000-C000-000000000046")]
      private interface IContextMenu
      {
          void QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, uint uFlags);
          void InvokeCommand(ref CMINVOKECOMMANDINFO pici);
          void GetCommandString();
      }

      /// <summary>
      /// Only GetUIObjectOf is called. The other members hold their vtable slots in declaration
      /// order, so that GetUIObjectOf lands on the eighth entry after IUnknown's.
      /// </summary>
      [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E6-0000-0000-C000-000000000046")]
      private interface IShellFolder
      {
          void ParseDisplayName();
          void EnumObjects();
          void BindToObject();
          void BindToStorage();
          void CompareIDs();
          void CreateViewObject();
          void GetAttributesOf();

          void GetUIObjectOf(IntPtr hwnd, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr reserved, out IContextMenu ppv);

          void GetDisplayNameOf();
          void SetNameOf();
      }

      [StructLayout(LayoutKind.Sequential)]
      private struct POINT { public int X; public int Y; }

      [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
      private static extern int SHParseDisplayName(string name, IntPtr pbc, out IntPtr pidl, uint sfgao, out uint psfgao);

      [DllImport("shell32.dll")]
      private static extern int SHBindToParent(IntPtr pidl, ref Guid riid, out IShellFolder ppv, out IntPtr ppidlLast);

      [DllImport("user32.dll")] private static extern IntPtr CreatePopupMenu();
      [DllImport("user32.dll")] private static extern bool DestroyMenu(IntPtr hMenu);
      [DllImport("user32.dll")] private static extern bool GetCursorPos(out POINT pt);
      [DllImport("user32.dll")] private static extern uint TrackPopupMenu(IntPtr hMenu, uint flags, int x, int y, int r, IntPtr hwnd, IntPtr rect);

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
      private struct CMINVOKECOMMANDINFO
      {
          public int cbSize;
          public int fMask;
          public IntPtr hwnd;
          /// <summary>
          /// An IntPtr rather than a string, so that it can carry a small integer command offset
          /// instead of a verb name.
          /// </summary>
          public IntPtr lpVerb;
          [MarshalAs(UnmanagedType.LPStr)] public string lpParameters;
          [MarshalAs(UnmanagedType.LPStr)] public string lpDirectory;
          public int nShow;
          public int dwHotKey;
          public IntPtr hIcon;
      }

      #endregion

      /* public entry ------------------------------------------------------- */

      public static void Show(string filePath, Window owner)
      {
          // 1) IDLIST + ShellFolder
          // A path that no longer exists or can't be parsed shows no menu.
          if (SHParseDisplayName(filePath, IntPtr.Zero, out var pidl, 0, out _) != 0) return;
          IntPtr hMenu = IntPtr.Zero;
          // Both early returns inside the try still pass through finally, so pidl is freed on
          // every path once parsing has succeeded.
          try
          {
              Guid iidShellFolder = typeof(IShellFolder).GUID;
              // The child pidl is relative to the parent folder, which is the form GetUIObjectOf
              // expects; it points into pidl, so only pidl is freed.
              if (SHBindToParent(pidl, ref iidShellFolder, out var folder, out var lastItem) != 0) return;

              // 2) IContextMenu
              Guid iidContextMenu = typeof(IContextMenu).GUID;
              folder.GetUIObjectOf(IntPtr.Zero, 1, new[] { lastItem }, ref iidContextMenu, IntPtr.Zero, out var ctx);

              // 3) 팝업 생성 / 쿼리
              hMenu = CreatePopupMenu();
              // IDs are handed out from 1 up to 0x7FFF, which leaves 0 free to mean that nothing
              // was chosen in TrackPopupMenu.
              ctx.QueryContextMenu(hMenu, 0, 1, 0x7FFF, 0);

              // 4) 마우스 위치에 표시
              GetCursorPos(out var pt);
              var hwnd = new WindowInteropHelper(owner).Handle;

              const uint TPM_RETURNCMD = 0x00000100u;   // 선택된 커맨드 ID 만 반환
              // With TPM_RETURNCMD the chosen ID comes back as the return value instead of being
              // posted to the owner as WM_COMMAND; the value is 0 when the menu is dismissed.
              uint cmd = TrackPopupMenu(hMenu, TPM_RETURNCMD, pt.X, pt.Y, 0, hwnd, IntPtr.Zero);
              if (cmd == 0) return;                     // 취소됨

              // The verb is the offset from the first ID given to QueryContextMenu; for example,
              // an item returned as 5 is sent as offset 4.
              var ci = new CMINVOKECOMMANDINFO
              {
                  cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFO>(),
                  hwnd = hwnd,
                  lpVerb = (IntPtr)(cmd - 1),
                  nShow = 1
              };
              ctx.InvokeCommand(ref ci);
          }
          finally
          {
              // The menu and the item ID list are this call's, whether a command ran or not.
              if (hMenu != IntPtr.Zero) DestroyMenu(hMenu);
              Marshal.FreeCoTaskMem(pidl);
          }
      }
  }
