using System.Windows;
using System.Windows.Media;

namespace ezFinder.Utils;

/// <summary>
/// Visual-tree lookups that the views call unqualified through <c>using static</c>.
/// </summary>
public static class VisualTreeHelpers
{
    /// <summary>
    /// Depth-first search below parent for the first element of type T.
    /// </summary>
    public static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            var found = child as T ?? FindVisualChild<T>(child);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// The element itself or its nearest visual parent of type T.
    /// </summary>
    public static T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject
    {
        while (current != null && current is not T)
            current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
        return current as T;
    }
}
