using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ezFinder.Controls;

/// <summary>
/// Thread-marshalled collection with bulk operations.
/// Use AddRange/ReplaceRange for new-data or non-virtualized lists.
/// Do NOT call ReplaceRange on a VirtualizingStackPanel (it will Reset).
/// </summary>
public class BulkObservableCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// All mutations and change events are run on this dispatcher so bound views are only touched
    /// from their own thread.
    /// </summary>
    private readonly Dispatcher _dispatcher;

    /// <summary>
    /// Falls back to the current thread's dispatcher when no application exists.
    /// </summary>
    public BulkObservableCollection()
        : this(Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher) { }

    public BulkObservableCollection(Dispatcher dispatcher) => _dispatcher = dispatcher;

    private void InvokeIfRequired(Action action, DispatcherPriority prio = DispatcherPriority.DataBind)
    {
        // Invoke blocks the caller until the UI thread has applied the change, so the caller sees
        // the updated count on return.
        if (_dispatcher.CheckAccess()) action();
        else _dispatcher.Invoke(prio, action);
    }

    /// <summary>
    /// If 'clear' is true: clears then adds (emits Reset).
    /// If 'clear' is false: appends (emits Add).
    /// </summary>
    public void ReplaceRange(IEnumerable<T> items, bool clear = true)
    {
        if (items == null) return;
        InvokeIfRequired(() =>
        {
            if (clear)
            {
                Items.Clear();
                // Items is changed directly so that no per-item events fire, and one Reset
                // follows.
                foreach (var it in items) Items.Add(it);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                AddRange(items);
            }
            
        }, DispatcherPriority.DataBind);
    }

    public void AddRange(IEnumerable<T> items)
    {
        if (items == null) return;
        InvokeIfRequired(() =>
        {
            var list = items.ToList();
            // Add raises an Add event per item, with Count and the indexer, since WPF's collection
            // views take no Add event that carries several items; empty input raises none.
            foreach (var it in list) Add(it);
        }, DispatcherPriority.DataBind);
    }

    public void RemoveWhere(Predicate<T> match)
    {
        if (match == null) return;
        InvokeIfRequired(() =>
        {
            var toRemove = Items.Where(i => match(i)).ToList();
            if (toRemove.Count == 0) return;
            // Remove deletes the first equal element, so with duplicates a different instance may
            // go; each removal raises its own Remove event with its index, as WPF's list views
            // need, and Count and the indexer change.
            foreach (var it in toRemove) Remove(it);
        }, DispatcherPriority.DataBind);
    }

    /// <summary>
    /// Routes every change event, including the base class's single-item ones, to the dispatcher
    /// thread.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // Already UI thread
        if (_dispatcher.CheckAccess()) base.OnCollectionChanged(e);
        else _dispatcher.Invoke(() => base.OnCollectionChanged(e));
    }
}
