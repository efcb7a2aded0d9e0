/*
 * Code-behind for a borderless, resizable search window that hides instead of closing, with its
 * own mouse dragging, keyboard navigation and "always on top" choices. A message hook on the
 * native window answers the application's WM_BRINGTOFRONT message by showing, restoring and
 * focusing the window. Search text goes from SearchTextBox into MainViewModel.SearchText on each
 * change. Keys pressed in the window are seen first by MainWindow_PreviewKeyDown, which drives the
 * result list and the view model's keyword mode. Other handlers open links, folders and dialogs,
 * and reload settings or commands after a dialog confirms.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

using ezFinder.Models;
using ezFinder.ViewModels;
using ezFinder.Views;
using ezFinder.Views.Settings;
using ezFinder.Native;
using ezFinder.Services;
using static ezFinder.Utils.VisualTreeHelpers;
using Fenravik.Core.Enums;
using Fenravik.Core.Models;
using Fenravik.Core.Services;
using Fenravik.Core.Wpf.Services;

namespace ezFinder.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window_Closing lets a close go through only when this is true; otherwise the close is
        /// cancelled and the window is just hidden.
        /// </summary>
        private bool _allowRealClose = false;
        /// <summary>
        /// Set on left-button press and cleared on release; Window_MouseMove moves the window only
        /// while it is true.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// Cursor position inside the window at press time, in WPF units, subtracted from the
        /// cursor's screen position so the window keeps the same grab point while dragged.
        /// </summary>
        private Point _dragOffset;
        /// <summary>
        /// Only the WhileSearching value makes each text change set Topmost again; the three
        /// AlwaysOnTop menu handlers set it.
        /// </summary>
        private MainViewModel.AlwaysOnTopMode _topMode;

        /// <summary>
        /// WndProc compares every incoming message id against this value, which the App defines.
        /// </summary>
        private uint WM_BRINGTOFRONT => App.WM_BRINGTOFRONT;

        /// <summary>
        /// Returns the cursor position in physical screen pixels, which Window_MouseMove converts
        /// to WPF units.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        public MainWindow()
        {
            InitializeComponent();
            PreviewKeyDown += MainWindow_PreviewKeyDown;

            // CaptionHeight 0 leaves no title-bar area to drag by, so the mouse handlers below
            // move the window, while the 4-unit resize border keeps the edges resizable.
            var chrome = new WindowChrome
            {
                CaptionHeight = 0,
                CornerRadius = new CornerRadius(4),
                GlassFrameThickness = new Thickness(0),
                NonClientFrameEdges = NonClientFrameEdges.None,
                ResizeBorderThickness = new Thickness(4)
            };

            WindowChrome.SetWindowChrome(this, chrome);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle exists only from OnSourceInitialized on, so the hook is added here
            // and not in the constructor.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
            hwndSource.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Other messages leave handled false, so WPF processes them as usual.
            if (msg == WM_BRINGTOFRONT)
            {
                BringToFront();
                handled = true;
            }
            return IntPtr.Zero;
        }

        // 真正移到最上層與獲得焦點。
        public void BringToFront()
        {
            // Runs on the window's dispatcher thread, so BringToFront may also be called from
            // another thread.
            Dispatcher.Invoke(() =>
            {
                // A hidden window is shown first, and a minimized one is restored, so the
                // activation calls below act on a visible window.
                if (!IsVisible)
                {
                    Show();
                }

                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Win32Helpers.BringToFrontStrong(this);
                LogHelper.LoggingAsync(EventTypeEnum.Screen, EventNameEnum.App_activate_view, null);
                // Focus is given before and after ForceActivate, and once more through BeginInvoke
                // at Input priority, so the search box ends up focused after the activation has
                // been processed.
                System.Windows.Input.Keyboard.Focus(SearchTextBox);
                Win32Helpers.ForceActivate(this);

                 Dispatcher.BeginInvoke(new Action(() =>
                 {
                     SearchTextBox.Focus();
                 }), System.Windows.Threading.DispatcherPriority.Input);
            });
        }

        // 處理 Esc 收起
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Clearing the text before hiding means the next show starts with an empty search;
                // the change also reaches the view model through SearchTextBox_TextChanged.
                SearchTextBox.Text = "";
                Hide();
            }
        }

        // 阻止按X關閉
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // The text is cleared even when a real close is allowed.
            SearchTextBox.Text = "";
            if (_allowRealClose)
            {
                return;
            }

            // Cancelling keeps the window object alive, so BringToFront can show it again later.
            e.Cancel = true;
            Hide();
        }

        // 失去焦點後自動關閉
        private void MainWindow_Deactivated(object? sender, EventArgs e)
        {
            SearchTextBox.Text = "";
            // Losing activation hides the window the same way Esc does, after clearing the search.
            Hide();
        }

        // 讓外框可按住拖曳
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            _dragOffset = e.GetPosition(this);
            // Capturing the mouse keeps move and button-up events coming to the sender even if the
            // cursor leaves it during a fast drag.
            Mouse.Capture((UIElement)sender);
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            POINT screenPos;
            GetCursorPos(out screenPos);

            // 調整 DPI
            var source = PresentationSource.FromVisual(this);
            // TransformFromDevice turns device pixels into WPF units, or is identity when no
            // presentation source exists. At 150% scaling, cursor (1500, 900) gives (1000, 600);
            // with offset (20, 10) the window moves to Left 980, Top 590.
            Matrix dpiMatrix = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            var wpfPoint = dpiMatrix.Transform(new Point(screenPos.X, screenPos.Y));

            Left = wpfPoint.X - _dragOffset.X;
            Top = wpfPoint.Y - _dragOffset.Y;
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            // Releasing capture ends the drag started in Window_MouseLeftButtonDown.
            Mouse.Capture(null);
        }

        private void Textbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchTextBox.Focus();
            // Puts the caret after the last character instead of where the click landed.
            SearchTextBox.CaretIndex = SearchTextBox.Text.Length;
        }

        private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change scrolls the result list back to the top, so new results are seen
            // from their first item.
            var scrollViewer = FindVisualChild<ScrollViewer>(FileListView);
            scrollViewer?.ScrollToVerticalOffset(0);
            if (DataContext is MainViewModel vm)
            {
                vm.SearchText = SearchTextBox.Text;
            }
            // In the other top modes, Topmost is left as the menu set it.
            if (_topMode == MainViewModel.AlwaysOnTopMode.WhileSearching)
                ApplyTopmostBySearch(SearchTextBox.Text);
        }

        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is not MainViewModel vm)
            {
                return;
            }

            // The ListView is found by name inside the FileListView control; without it no key is
            // handled here.
            if (FileListView.FindName("SearchResultList") is not ListView listView)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Enter:
                    // A "load more" row runs its command, a file row opens its path through the
                    // view model, and any other case runs the search text as a keyword. The key is
                    // marked handled so it does not also reach the text box.
                    if (listView.SelectedItem is LoadMoreViewModel loadMoreVm)
                    {
                        loadMoreVm.LoadMoreCommand.Execute(null);
                    }
                    else if (listView.SelectedItem is MftRecordViewModel mftRecordViewModel)
                    {
                        vm.TryExecute_Explorer(mftRecordViewModel.FullPath);
                    }
                    else
                    {
                        vm.TryExecute_Keyword(vm.SearchText);
                    }
                    e.Handled = true;
                    break;

                case Key.Space:
                    try
                    {
                        // PreviewKeyDown fires before the space is typed, so the text has no
                        // trailing space yet. With "g" matching a command key (case-insensitive),
                        // parts is ["g"], length 1, so keyword mode turns on; with "g cats",
                        // length 2, the mode is left as it was.
                        if (vm.SearchResults.Count() == 0) break;

                        string[] parts = vm.SearchText.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (SettingManager.Instance.Commands.FirstOrDefault(s => s.CommandKey.Equals(parts[0], StringComparison.OrdinalIgnoreCase)) == null) break;
                        if (parts.Length != 2) vm.kewordMode = true;
                        if (vm.kewordMode) vm.ChangeKeywordHint(true);
                    }
                    catch (System.Exception ex)
                    {
                    }
                    break;

                case Key.Back:
                    try
                    {
                        if (vm.kewordMode == true)
                        {
                            // Checked before the character is deleted: "g x" still splits into two
                            // parts and stays in keyword mode, while "g" gives one part, so
                            // keyword mode and its hint are switched off.
                            if (vm.SearchText.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries).Length <= 1) vm.kewordMode = false;
                            if (vm.kewordMode == false) vm.ChangeKeywordHint(false);
                        }
                    }
                    catch (System.Exception ex)
                    {
                    }
                    break;

                case Key.Down:
                    // Moves the selection down one row, stopping at the last item; the key is
                    // handled only when the selection moved, and the keyword hint is cleared.
                    if (listView.Items.Count == 0) break;
                    var next = listView.SelectedIndex + 1;
                    if (next <= listView.Items.Count - 1)
                    {
                        listView.SelectedIndex = next;
                        listView.ScrollIntoView(listView.SelectedItem);
                        vm.ChangeKeywordHint(false);
                        e.Handled = true;
                    }
                    break;

                case Key.Up:
                    if (listView.Items.Count == 0) break;
                    var prev = listView.SelectedIndex - 1;
                    // Index -1 is allowed, so Up from the first row clears the selection; from -1
                    // the next index is -2, nothing changes and the key is not handled.
                    if (prev >= -1)
                    {
                        listView.SelectedIndex = prev;
                        listView.ScrollIntoView(listView.SelectedItem);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void Login_Button_Click(object sender, RoutedEventArgs e)
        {
            LoginPopup.IsOpen = !LoginPopup.IsOpen;
        }

        private void MenuLogin_Click(object s, RoutedEventArgs e)
        {
            LoginPopup.IsOpen = false;
            // The popup is closed before the item runs its action.
            UcPopupItemLoginUser.Execute();
        }

        private void MenuPoint_Click(object s, RoutedEventArgs e)
        {
            LoginPopup.IsOpen = false;
            UcPopupItemPoint.Execute();
        }

        private void Settings_Button_Click(object sender, RoutedEventArgs e)
        {
            var settingsView = new SettingsView
            {
                Owner = this
            };

            // Settings are reloaded only when the dialog closes with a true result, not when it is
            // cancelled.
            var result = settingsView.ShowDialog();
            if (result == true)
            {
                if (DataContext is MainViewModel vm)
                {
                    vm.ReloadSettings();
                }
            }
        }
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which hides the window unless a real close is allowed.
            Close();
        }

        private void Command_Clicked(object sender, RoutedEventArgs e)
        {
            // Only buttons whose parameter is a CommandItem with a non-blank SearchUrl do
            // anything. UseShellExecute lets the shell open the URL with its default handler, and
            // any failure is shown with the exception message.
            if (sender is Button btn && btn.CommandParameter is CommandItem item && !string.IsNullOrWhiteSpace(item.SearchUrl))
            {
                try
                {
                    // use ProcessStartInfo with UseShellExecute = true
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = item.SearchUrl,
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                catch (Exception ex)
                {
                    new CustomMessageBox
                    {
                        MsgTitle = CoreLanguageManager.Instance.GetLocalizedString("Msg_Fail"),
                        MsgContent = ex.Message,
                        ShowCancelButton = false
                    }.ShowDialog();
                }
            }
        }

        private void Command_Add_Clicked(object sender, RoutedEventArgs e)
        {
            var dialog = new CommandDialog
            {
                Owner = this
            };

            // A new command is saved only when the dialog returns true with a non-null result.
            // Refreshing MainCommandsView then makes the list show it.
            if (dialog.ShowDialog() == true && dialog.Result is not null)
            {
                var newCmd = dialog.Result;
                if (DataContext is MainViewModel vm)
                {
                    SettingManager.Instance.AddCommand(newCmd);
                    vm.MainCommandsView.Refresh();
                }
            }
        }

        private void SelectedFile_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The path text is read from the link's first Run; a blank text or a first inline that
            // is not a Run does nothing.
            if (sender is Hyperlink link && link.Inlines.FirstInline is Run run)
            {
                var text = run.Text;
                if (string.IsNullOrWhiteSpace(text)) return;

                try
                {
                    // 優先嘗試開啟資料夾；如果是一個檔案路徑就開其父資料夾
                    string target = text;
                    // A file path is replaced by its parent folder, e.g. "C:\a\b.txt" opens
                    // "C:\a"; a folder path is kept. If neither exists, nothing opens and no
                    // message appears.
                    if (System.IO.File.Exists(text))
                    {
                        target = System.IO.Path.GetDirectoryName(text) ?? text;
                    }

                    if (System.IO.Directory.Exists(target))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = target,
                            UseShellExecute = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    new CustomMessageBox
                    {
                        MsgTitle = CoreLanguageManager.Instance.GetLocalizedString("Msg_Fail"),
                        MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Detail_File_Open_Fail"),
                        ShowCancelButton = false
                    }.ShowDialog();
                }
            }
        }

        private void Menu_AlwaysOnTop_Off_Click(object sender, RoutedEventArgs e)
        {
            _topMode = MainViewModel.AlwaysOnTopMode.Off;
            // Off and Always set Topmost once; later text changes leave it alone.
            Topmost = false;
        }

        private void Menu_AlwaysOnTop_Always_Click(object sender, RoutedEventArgs e)
        {
            _topMode = MainViewModel.AlwaysOnTopMode.Always;
            Topmost = true;
        }

        /// <summary>
        /// From now on, each change of the search text sets Topmost again.
        /// </summary>
        private void Menu_AlwaysOnTop_WhileSearch_Click(object sender, RoutedEventArgs e)
        {
            // The mode is applied at once with the current search text instead of waiting for the
            // next change.
            _topMode = MainViewModel.AlwaysOnTopMode.WhileSearching;
            if (DataContext is MainViewModel vm)
            {
                ApplyTopmostBySearch(vm.SearchText);
            }
        }

        private void ApplyTopmostBySearch(string? text)
        {
            // Topmost only while the text holds a non-space character; "" and "  " both clear it.
            Topmost = !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Same layout as the Win32 POINT, two 32-bit ints X then Y, so GetCursorPos can fill it as
        /// an out parameter.
        /// </summary>
        private struct POINT
        {
            public int X;
            public int Y;
        }
    }
}
