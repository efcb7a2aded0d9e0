/*
 * Lets the user add, delete and reorder shortcut entries in a list, where reordering is done by
 * mouse drag and drop. A drag starts in the preview mouse handlers once the pointer passes the
 * system drag distance. It shows a ghost adorner over the row and then blocks in DoDragDrop until
 * the drag ends. While it blocks, DragOver auto-scrolls the list, picks an insertion index from
 * row midpoints and draws a line there, and Drop moves the item inside the bound
 * ObservableCollection. The fields _draggedItem, _insertionIndex and _insertionAdorner carry state
 * between these handlers and are cleared when each drag ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ezFinder.Controls;
using ezFinder.Models;
using ezFinder.ViewModels.Settings;
using Fenravik.Core.Wpf.Services;
using static ezFinder.Utils.VisualTreeHelpers;

namespace ezFinder.Views.Settings
{
    public partial class SettingsShortcutView : UserControl
    {
        /// <summary>
        /// Press position, recorded on every left press and compared in PreviewMouseMove to decide
        /// when a movement counts as a drag.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Bound item being dragged, set when a drag starts and reset to null afterwards;
        /// ListView_Drop acts only while it is set.
        /// </summary>
        private object _draggedItem;

        private DragGhostAdorner _ghostAdorner;
        private AdornerLayer _adornerLayer;

        /// <summary>
        /// Target position for the dragged item, from 0 to Items.Count, where Items.Count means
        /// append; -1 means not yet computed.
        /// </summary>
        private int _insertionIndex = -1;
        /// <summary>
        /// Created on the first DragOver that finds a row and reused for the rest of the drag.
        /// </summary>
        private InsertionLineAdorner _insertionAdorner;

        public SettingsShortcutView()
        {
            InitializeComponent();
            // When SettingsView builds this page, its object initializer runs after this
            // constructor and replaces this model with the window's shared one.
            DataContext = new SettingsShortcutViewModel();
            // GiveFeedback bubbles up from the dragged row, so handling it on the control covers
            // drags started from any row.
            DragDrop.AddGiveFeedbackHandler(this, ListView_GiveFeedback);
        }

        private void AddShortcut_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SettingsShortcutViewModel vm)
            {
                // New entries take the key currently held by the view model and always start in
                // AltAlt mode.
                ShortcutItem shortcut = new ShortcutItem
                {
                    ShortcutKey = vm.ShortcutKey,
                    ShortcutMode = ShortcutMode.AltAlt
                };

                vm.AddShortcut(shortcut);
            }
        }

        private void DeleteShortcut_Click(object sender, RoutedEventArgs e)
        {
            // The delete button sits inside a row, so its DataContext is that row's ShortcutItem.
            if (sender is Button btn && btn.DataContext is ShortcutItem item)
            {
                if (DataContext is SettingsShortcutViewModel vm)
                {
                    var customMessageBox = new CustomMessageBox()
                    {
                        ShowMsgTitle = false,
                        MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Command_Delete"),
                        ShowCancelButton = true,
                        Owner = Window.GetWindow(this)
                    };
                    customMessageBox.ShowDialog();
                    // Only a result of true deletes; cancelling or a null result leaves the list
                    // untouched.
                    if (customMessageBox.Result == true)
                        vm.DeleteShortcut(item);
                }
            }
        }


        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves that start over a TextBox or a Button are ignored, so editing text or pressing
            // a row's delete button never begins a drag.
            if (FindAncestor<TextBox>(e.OriginalSource as DependencyObject) != null ||
                FindAncestor<Button>(e.OriginalSource as DependencyObject) != null)
                return;

            // Each axis is compared with its system minimum drag distance; with a minimum of 4, a
            // press at (10,10) starts a drag once the pointer reaches x 15 or y 15, or 5 and
            // below.
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(_startPoint.X - e.GetPosition(null).X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(_startPoint.Y - e.GetPosition(null).Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                var listView = sender as ListView;
                var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listView == null || listViewItem == null) return;

                // Maps the row container back to its bound item, which DoDragDrop carries and
                // ListView_Drop looks up in the collection.
                _draggedItem = listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                if (_draggedItem != null)
                {
                    // 用 Dispatcher 包一層，延遲一幀再建立 Ghost
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Runs while DoDragDrop below is pumping messages, because that call
                        // blocks until the drag ends.
                        _ghostAdorner = new DragGhostAdorner(listViewItem);
                        _adornerLayer = AdornerLayer.GetAdornerLayer(listViewItem);
                        _adornerLayer?.Add(_ghostAdorner);
                    }), System.Windows.Threading.DispatcherPriority.Loaded);

                    // 啟動實際資料拖曳
                    DragDrop.DoDragDrop(listViewItem, _draggedItem, DragDropEffects.Move);

                    // 拖曳結束後移除 Adorner
                    _ghostAdorner?.Detach();
                    // Reached only after DoDragDrop returns, so the ghost exists exactly as long
                    // as the drag does.
                    _adornerLayer?.Remove(_ghostAdorner);
                    _ghostAdorner = null;
                    _adornerLayer = null;
                    // A drag cancelled or released outside the list gets no Drop, so its line and
                    // item are cleared here too.
                    if (_insertionAdorner != null)
                        AdornerLayer.GetAdornerLayer(listView)?.Remove(_insertionAdorner);
                    _insertionAdorner = null;
                    _draggedItem = null;
                }
            }
        }


        private void ListView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // On each feedback event, any mouse capture is released and the system drag cursors
            // are kept; marking the event handled stops it from bubbling further.
            Mouse.Capture(null);
            e.UseDefaultCursors = true;
            e.Handled = true;
        }


        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            var listView = sender as ListView;
            if (listView == null) return;

            // The pointer position in list view coordinates is used both for auto-scrolling and
            // for the midpoint test below.
            var position = e.GetPosition(listView);

            // 自動捲動
            var scrollViewer = FindVisualChild<ScrollViewer>(listView);
            if (scrollViewer != null)
            {
                double threshold = 30;
                double scrollSpeed = 8;

                // Within 30 pixels of the top or bottom edge, the list scrolls by 8 pixels per
                // DragOver event; for example, in a 300-pixel list, Y 10 scrolls up and Y 280
                // scrolls down.
                if (position.Y < threshold)
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollSpeed);
                else if (position.Y > listView.ActualHeight - threshold)
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollSpeed);
            }

            // Reset on every event so that an index from an earlier pointer position is never
            // reused.
            _insertionIndex = -1;

            // Rows are tested top to bottom, and the first whose midpoint lies below the pointer
            // becomes the insertion index; rows without a realized container are skipped.
            for (int i = 0; i < listView.Items.Count; i++)
            {
                var container = listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (container == null) continue;

                var bounds = VisualTreeHelper.GetDescendantBounds(container);
                var topLeft = container.TransformToAncestor(listView).Transform(new Point(0, 0));
                // For example, a row with its top at 40 and a height of 30 has its middle at 55: a
                // pointer at 50 picks this row and draws the line at 40, while a pointer at 60
                // moves the test on to the next row.
                double middleY = topLeft.Y + bounds.Height / 2;

                if (position.Y < middleY)
                {
                    _insertionIndex = i;

                    ShowInsertionLine(listView, topLeft.X, topLeft.Y, bounds.Width);
                    break;
                }
            }

            // Pointer below every realized row's midpoint means append at the end; no line is
            // drawn for this case, and one drawn before is hidden.
            if (_insertionIndex == -1)
            {
                _insertionIndex = listView.Items.Count;
                _insertionAdorner?.Hide();
            }

            // Runs on every DragOver so that row offsets follow the current index.
            ApplySlidingEffect(listView, _insertionIndex);
            e.Handled = true;
        }

        private void ApplySlidingEffect(ListView listView, int insertionIndex)
        {
            for (int i = 0; i < listView.Items.Count; i++)
            {
                if (listView.ItemContainerGenerator.ContainerFromIndex(i) is ListViewItem container)
                {
                    var transform = container.RenderTransform as TranslateTransform;
                    // A missing or frozen transform is replaced, because a frozen Freezable cannot
                    // be animated.
                    if (transform == null || transform.IsFrozen)
                    {
                        transform = new TranslateTransform();
                        container.RenderTransform = transform;
                    }

                    if (_draggedItem == null || container.DataContext == _draggedItem)
                    {
                        AnimateTransform(transform, 0); // 保持原地或 0
                        continue;
                    }

                    if (i >= insertionIndex)
                    {
                        AnimateTransform(transform, 0);
                    }
                    else
                    {
                        AnimateTransform(transform, 0); // 回正
                    }
                }
            }
        }

        /// <summary>
        /// Animates the Y offset to the given value over 180 ms with a cubic ease-out; starting a
        /// new animation replaces any animation already running on that property.
        /// </summary>
        private void AnimateTransform(TranslateTransform transform, double to)
        {
            var animation = new DoubleAnimation
            {
                To = to,
                Duration = TimeSpan.FromMilliseconds(180),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            ListView listView = sender as ListView;

            // Nothing moves unless a drag is active and DragOver has set an index.
            if (_draggedItem != null && _insertionIndex >= 0)
            {
                // 取得來源 ObservableCollection
                var items = listView?.ItemsSource as ObservableCollection<ezFinder.Models.ShortcutItem>;
                if (items != null)
                {
                    var sourceIndex = items.IndexOf((ShortcutItem)_draggedItem);
                    // Equal indexes mean the item already sits at the target.
                    if (sourceIndex >= 0 && sourceIndex != _insertionIndex)
                    {
                        // Move removes before it inserts, so a target after the source drops by
                        // one: with source 1 and index 4, Move(1, 3) places the item just before
                        // the row that was at 4, and an append index of 5 in a 5-item list becomes
                        // 4, the last slot.
                        if (sourceIndex < _insertionIndex)
                            _insertionIndex--; // adjust because removal before insertion shifts index

                        items.Move(sourceIndex, _insertionIndex);
                    }
                }
            }

            // Reset sliding offsets
            foreach (var item in listView.Items)
            {
                // Only realized containers that already hold a TranslateTransform are animated
                // back to a zero offset.
                if (listView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem container &&
                    container.RenderTransform is TranslateTransform transform)
                {
                    AnimateTransform(transform, 0);
                }
            }

            // Clean up adorners
            if (_insertionAdorner != null)
            {
                // The adorner is hidden and removed, so the next drag creates a fresh line
                // adorner.
                _insertionAdorner.Hide();
                var layer = AdornerLayer.GetAdornerLayer(listView);
                layer?.Remove(_insertionAdorner);
                _insertionAdorner = null;
            }

            // Cleared both here and after DoDragDrop returns.
            _draggedItem = null;
        }

        /// <summary>
        /// Draws a horizontal line across a row's top edge in list view coordinates, from x to x
        /// plus width.
        /// </summary>
        private void ShowInsertionLine(ListView listView, double x, double y, double width)
        {
            var start = new Point(x, y);
            var end = new Point(x + width, y);

            var layer = AdornerLayer.GetAdornerLayer(listView);
            // The adorner is created once per drag and afterwards only has its line endpoints
            // updated.
            if (_insertionAdorner == null)
            {
                _insertionAdorner = new InsertionLineAdorner(listView);
                layer?.Add(_insertionAdorner);
            }

            _insertionAdorner.UpdateLine(start, end);
        }
    }
}
