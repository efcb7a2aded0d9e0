/*
 * List control for search results that opens, logs and loads icons for the rows it shows. A
 * double-click opens the selected row's path through the shell and logs an open event, showing a
 * message box owned by the main window if that fails. On scroll changes it collects the rows in
 * and just below the visible range and passes them to FileManager.LoadIconsBatchAsync. A button
 * picked as the selection is cleared so it does not stay selected.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;


using ezFinder.Utils;
using ezFinder.ViewModels;
using Fenravik.Core.Enums;
using Fenravik.Core.Models;
using Fenravik.Core.Models.Request.MetaData;
using Fenravik.Core.Services;
using Fenravik.Core.Wpf.Services;

namespace ezFinder.Views
{
    public partial class SearchResultListView : UserControl
    {
        private readonly HashSet<(string path, ulong number)> _pathRequestCache = new();
        public SearchResultListView()
        {
            InitializeComponent();
        }

        private void SearchResultList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SearchResultList.SelectedItem is MftRecordViewModel mftRecordViewModel)
            {
                var fullPath = mftRecordViewModel.FullPath;
                // Rows with a blank path are ignored before any shell call or log entry.
                if (string.IsNullOrWhiteSpace(fullPath)) return;

                try
                {
                    // Folders and files are opened alike with the shell's default handler; a path
                    // that is neither opens nothing but is still logged below.
                    if (Directory.Exists(fullPath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = fullPath,
                            UseShellExecute = true
                        });
                    }
                    else
                    if (File.Exists(fullPath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = fullPath,
                            UseShellExecute = true
                        });
                    }

                    LogHelper.LoggingAsync(EventTypeEnum.Operation, EventNameEnum_ezFinder.OpenFile,
                        new MetaDataCoreFeatureEzFinderModel(TriggerSourceEnum.Double_Clicd));
                }
                catch (Exception ex)
                {
                    // The message box is owned by the application's main window so it opens over
                    // it.
                    new CustomMessageBox
                    {
                        MsgTitle = CoreLanguageManager.Instance.GetLocalizedString("Msg_Fail"),
                        MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Detail_File_Open_Fail"),
                        ShowCancelButton = true,
                        Owner = App.Current.MainWindow
                    }.ShowDialog();
                }
            }
        }

        private async void SearchResultList_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            if (DataContext is not MainViewModel vm) return;

            var scrollViewer = FindScrollViewer(SearchResultList);
            if (scrollViewer is null) return;

            // 計算可視範圍和對應項目索引
            int firstVisibleIndex = Math.Max(0, (int)Math.Floor(scrollViewer.VerticalOffset));
            int visibleCount = Math.Max(1, (int)Math.Ceiling(scrollViewer.ViewportHeight));
            // With no items, last is -1, the loop does not run and an empty list is passed on.
            int lastVisibleIndex = Math.Min(SearchResultList.Items.Count - 1, firstVisibleIndex + visibleCount + 4);

            var newlyVisible = new List<MftRecordViewModel>();
            for (int i = firstVisibleIndex; i <= lastVisibleIndex; i++)
            {
                if (SearchResultList.Items[i] is MftRecordViewModel item)
                {
                    newlyVisible.Add(item);
                }
            }
            await FileManager.LoadIconsBatchAsync(newlyVisible);
        }

        private static ScrollViewer? FindScrollViewer(DependencyObject root)
        {
            // Depth-first search returns the root itself if it is a ScrollViewer, else the first
            // one found among its descendants, or null.
            if (root is null) return null;
            if (root is ScrollViewer sv) return sv;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
                var result = FindScrollViewer(child);
                if (result != null) return result;
            }
            return null;
        }

        // 避免因按下按鈕WPF預設選到按鈕
        private void SearchResultList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clicking a button inside the list could make it the selected item, so the selection
            // is cleared right away.
            if (SearchResultList.SelectedItem is Button)
            {
                SearchResultList.SelectedItem = null;
            }
        }
    }
}
