/*
 * Settings page that lists command items and lets the user add, delete, show or hide, and
 * drag-reorder them. Row buttons open dialogs or clone items, and the edits go to a view model the
 * page creates itself. Reordering runs as a chain of handlers: a mouse press records where it
 * started, movement past the system drag distance starts DoDragDrop with a ghost adorner, and
 * DragOver picks a gap index and draws a line there. Drop moves the item in the bound collection.
 * The drag state in the fields lives only from drag start until Drop or the end of DoDragDrop.
 */
using ezFinder.Controls;
using ezFinder.Models;
using ezFinder.ViewModels.Settings;
using Fenravik.Core.Wpf.Services;
using static ezFinder.Utils.VisualTreeHelpers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ezFinder.Views.Settings;

public partial class SettingsCommandView : UserControl
{
    /// <summary>
    /// Press position relative to the root element. The move handler compares against it in the
    /// same space to decide when a drag begins.
    /// </summary>
    private Point _startPoint;
    /// <summary>
    /// The data item being dragged. It is non-null only while a drag is in progress, and both
    /// DragOver and Drop read it.
    /// </summary>
    private object? _draggedItem;

    private DragGhostAdorner? _ghostAdorner;
    private AdornerLayer? _adornerLayer;
    private InsertionLineAdorner? _insertionAdorner;
    /// <summary>
    /// Gap index where a drop would land: 0 is before the first row and Count is after the last. -1
    /// means no gap has been chosen yet.
    /// </summary>
    private int _insertionIndex = -1;

    public SettingsCommandView()
    {
        InitializeComponent();

        // The page builds its own view model, so every handler below reaches it by casting
        // DataContext.
        DataContext = new SettingsCommandViewModel();

        // 기본 드래그 방지 (핵심)
        DragDrop.AddGiveFeedbackHandler(this, ListView_GiveFeedback);
    }

    #region Commands

    /// <summary>
    /// Opens the add dialog modally. An item is added only when the dialog returns true and also
    /// has a non-null Result.
    /// </summary>
    private void AddCommand_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new CommandDialog
        {
            Owner = Window.GetWindow(this)
        };

        if (dialog.ShowDialog() == true && dialog.Result != null)
        {
            if (DataContext is SettingsCommandViewModel vm)
            {
                vm.AddCommand(dialog.Result);
            }
        }
    }

    /// <summary>
    /// The row's CommandItem comes from the clicked button's DataContext. It is deleted only after
    /// the confirmation box returns true, so closing or cancelling the box keeps the item.
    /// </summary>
    private void DeleteCommand_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.DataContext is CommandItem command)
        {
            if (DataContext is SettingsCommandViewModel vm)
            {
                var dialog = new CustomMessageBox
                {
                    ShowMsgTitle = false,
                    MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Command_Delete"),
                    ShowCancelButton = true,
                    Owner = Window.GetWindow(this)
                };

                dialog.ShowDialog();

                if (dialog.Result == true)
                {
                    vm.DeleteCommand(command);
                }
            }
        }
    }

    /// <summary>
    /// Shows or hides a row by putting a clone with the flipped flag into the same slot. The view
    /// model sees a replaced item instead of a change to the original. An item not found in
    /// SettingCommands is ignored.
    /// </summary>
    private void ShowHide_Button_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsCommandViewModel vm)
            return;

        if (sender is not Button button)
            return;

        if (button.DataContext is not CommandItem command)
            return;

        int index = vm.SettingCommands.IndexOf(command);
        if (index < 0)
            return;

        var clone = command.Clone();
        clone.IsVisible = !command.IsVisible;

        vm.SettingCommands[index] = clone;
    }

    /// <summary>
    /// Only records the start point. The drag itself is decided later in PreviewMouseMove.
    /// </summary>
    private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _startPoint = e.GetPosition(null);
    }

    private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        // 텍스트박스 내부 드래그 방지
        if (FindAncestor<TextBox>(e.OriginalSource as DependencyObject) != null ||
            FindAncestor<Button>(e.OriginalSource as DependencyObject) != null)
            return;

        // A drag starts only after the left button moves farther than the system minimum in X or
        // Y. Smaller jitter stays an ordinary click.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            Point currentPosition = e.GetPosition(null);

            if (Math.Abs(_startPoint.X - currentPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(_startPoint.Y - currentPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                var listView = sender as ListView;
                // The row under the pointer is found by walking up from the hit element. Presses
                // outside any row cannot start a drag.
                var container = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);

                if (listView == null || container == null)
                    return;

                _draggedItem = listView.ItemContainerGenerator
                                       .ItemFromContainer(container);

                if (_draggedItem == null)
                    return;

                // ★ ghost 먼저 시작 (렉 방지 핵심)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _ghostAdorner = new DragGhostAdorner(container);
                    _adornerLayer = AdornerLayer.GetAdornerLayer(container);
                    _adornerLayer?.Add(_ghostAdorner);
                }), System.Windows.Threading.DispatcherPriority.Loaded);

                // DoDragDrop blocks until the drag ends. Everything after it is cleanup that runs
                // once, whether the item was dropped, cancelled, or released elsewhere.
                DragDrop.DoDragDrop(container, _draggedItem, DragDropEffects.Move);

                _ghostAdorner?.Detach();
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

    /// <summary>
    /// Registered on the whole page in the constructor. It releases mouse capture and tells WPF to
    /// use its standard drag cursors for every drag feedback event.
    /// </summary>
    private void ListView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
        // 이동 커서 강제 사용
        System.Windows.Input.Mouse.Capture(null);
        e.UseDefaultCursors = true;
        e.Handled = true;
    }

    private void ListView_DragOver(object sender, DragEventArgs e)
    {
        var listView = sender as ListView;
        if (listView == null)
            return;

        Point pos = e.GetPosition(listView);

        // Auto-scrolls while dragging. Within 30 px of the top or bottom edge, each DragOver event
        // moves the offset by 8 px.
        var scrollViewer = FindVisualChild<ScrollViewer>(listView);
        if (scrollViewer != null)
        {
            double edgeThreshold = 30;
            double scrollSpeed = 8;

            if (pos.Y < edgeThreshold)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollSpeed);
            }
            else if (pos.Y > listView.ActualHeight - edgeThreshold)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollSpeed);
            }
        }

        _insertionIndex = -1;

        // The gap is the first realized row whose vertical center lies below the pointer. For
        // example, rows at Y 0, 40 and 80 that are 40 high have centers at 20, 60 and 100. A
        // pointer at Y 70 gives index 2, and the line is drawn at Y 80. Rows that are not realized
        // are skipped.
        for (int i = 0; i < listView.Items.Count; i++)
        {
            var container = listView.ItemContainerGenerator
                                    .ContainerFromIndex(i) as ListViewItem;

            if (container == null)
                continue;

            var bounds = VisualTreeHelper.GetDescendantBounds(container);
            var topLeft = container.TransformToAncestor(listView)
                                   .Transform(new Point(0, 0));

            // 정확한 중앙 계산
            double centerY = topLeft.Y + (bounds.Height / 2);

            if (pos.Y < centerY)
            {
                _insertionIndex = i;

                ShowInsertionLine(
                    listView,
                    topLeft.X,
                    topLeft.Y,
                    bounds.Width);

                break;
            }
        }

        if (_insertionIndex == -1)
        {
            // Below every row center, the gap is after the last item, at index Count; the line
            // drawn at an earlier row is hidden.
            _insertionIndex = listView.Items.Count;
            _insertionAdorner?.Hide();
        }

        // ⭐ 슬라이딩 효과 적용
        ApplySlidingEffect(listView, _insertionIndex);

        e.Handled = true;
    }

    /// <summary>
    /// Runs on every DragOver. It makes sure each realized row has an animatable TranslateTransform
    /// and animates that row's Y offset.
    /// </summary>
    private void ApplySlidingEffect(ListView listView, int insertionIndex)
    {
        for (int i = 0; i < listView.Items.Count; i++)
        {
            var container = listView.ItemContainerGenerator
                                    .ContainerFromIndex(i) as ListViewItem;

            if (container == null)
                continue;

            var transform = container.RenderTransform as TranslateTransform;
            // A missing or frozen transform cannot be animated, so it is replaced with a new one
            // first.
            if (transform == null || transform.IsFrozen)
            {
                transform = new TranslateTransform();
                container.RenderTransform = transform;
            }

            if (_draggedItem == null || container.DataContext == _draggedItem)
            {
                AnimateTransform(transform, 0);
                continue;
            }

            if (i >= insertionIndex)
            {
                AnimateTransform(transform, 0);
            }
            else
            {
                AnimateTransform(transform, 0);
            }
        }
    }

    /// <summary>
    /// Eases the Y offset to the target over 180 ms with a cubic ease-out. A new BeginAnimation on
    /// the same property replaces any animation already running.
    /// </summary>
    private void AnimateTransform(TranslateTransform transform, double to)
    {
        var anim = new DoubleAnimation
        {
            To = to,
            Duration = TimeSpan.FromMilliseconds(180),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        transform.BeginAnimation(TranslateTransform.YProperty, anim);
    }

    private void ListView_Drop(object sender, DragEventArgs e)
    {
        var listView = sender as ListView;

        if (_draggedItem != null && _insertionIndex >= 0)
        {
            var collection =
                listView?.ItemsSource as
                System.Collections.ObjectModel.ObservableCollection<CommandItem>;

            if (collection != null)
            {
                int currentIndex = collection.IndexOf((CommandItem)_draggedItem);

                // The gap index counts the dragged item as still present. Moving down therefore
                // needs one less: an item at index 1 dropped into gap 4 ends up at index 3 once it
                // is removed from its old slot.
                if (currentIndex >= 0 &&
                    currentIndex != _insertionIndex)
                {
                    // ✅ 한 줄 이동 핵심 로직
                    if (currentIndex < _insertionIndex)
                        _insertionIndex--;

                    collection.Move(currentIndex, _insertionIndex);
                }
            }
        }

        // 모든 TranslateTransform 초기화
        foreach (var item in listView.Items)
        {
            var container = listView.ItemContainerGenerator
                                    .ContainerFromItem(item) as ListViewItem;

            if (container?.RenderTransform is TranslateTransform t)
                AnimateTransform(t, 0);
        }

        // The insertion line is hidden and removed from the list's adorner layer. The next drag
        // then creates a fresh one.
        if (_insertionAdorner != null)
        {
            _insertionAdorner.Hide();

            var layer = AdornerLayer.GetAdornerLayer(listView);
            layer?.Remove(_insertionAdorner);

            _insertionAdorner = null;
        }

        _draggedItem = null;
    }

    private void ShowInsertionLine(
        ListView listView,
        double x,
        double y,
        double width)
    {
        Point p1 = new Point(x, y);
        Point p2 = new Point(x + width, y);

        var layer = AdornerLayer.GetAdornerLayer(listView);

        // One line adorner is reused across DragOver events and is removed when the drag ends.
        if (_insertionAdorner == null)
        {
            _insertionAdorner =
                new InsertionLineAdorner(listView);

            layer?.Add(_insertionAdorner);
        }

        // The line runs across the row's full width at the row's top edge.
        _insertionAdorner.UpdateLine(p1, p2);
    }

    /// <summary>
    /// Space presses are marked handled before the TextBox receives them, so no space can be typed
    /// into it.
    /// </summary>
    private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }
    }

    #endregion
}
