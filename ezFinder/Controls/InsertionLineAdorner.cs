/*
 * Draws a two-pixel blue line between two points over the adorned element; UpdateLine shows it at
 * new ends and Hide removes it, each requesting a repaint that OnRender answers.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ezFinder.Controls;

// Insertion point line adorner
public class InsertionLineAdorner : Adorner
{
    private Point _start;
    private Point _end;
    private bool _isVisible;

    public InsertionLineAdorner(UIElement adornedElement) : base(adornedElement)
    {
        IsHitTestVisible = false;
    }

    public void UpdateLine(Point start, Point end)
    {
        _start = start;
        _end = end;
        _isVisible = true;
        InvalidateVisual();
    }

    public void Hide()
    {
        _isVisible = false;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Until the first UpdateLine call the flag is false, so nothing is drawn.
        if (!_isVisible) return;

        var pen = new Pen(Brushes.DodgerBlue, 2);
        drawingContext.DrawLine(pen, _start, _end);
    }
}
