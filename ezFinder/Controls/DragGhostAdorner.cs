using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ezFinder.Controls;

// Simple ghost adorner
/// <summary>
/// A drag ghost <see cref="Adorner"/> that visually follows the mouse and displays a translucent
/// <see cref="VisualBrush"/> snapshot of the adorned element while dragging.
/// </summary>
public class DragGhostAdorner : Adorner
{
    private readonly VisualBrush? _visualBrush;
    private Point _position;

    /// <summary>
    /// Creates a new <see cref="DragGhostAdorner"/> bound to the specified element and starts
    /// following the mouse.
    /// </summary>
    /// <param name="adornedElement">The element to snapshot and render as the drag ghost.</param>
    public DragGhostAdorner(UIElement adornedElement) : base(adornedElement)
    {
        // The brush renders the live element, not a copy, so the ghost changes if the element
        // changes while dragging.
        _visualBrush = new VisualBrush(adornedElement)
        {
            Opacity = 0.7,          // Slight transparency for the drag ghost.
            Stretch = Stretch.None,
            AlignmentX = AlignmentX.Left,
            AlignmentY = AlignmentY.Top
        };

        // Without this the ghost would sit under the cursor and take hit tests away from drop
        // targets.
        IsHitTestVisible = false; // Don't interfere with hit testing.

        // Follow the mouse every render pass (runs on the UI thread; ~60 Hz).
        CompositionTarget.Rendering += OnRendering;
    }

    /// <summary>
    /// Tick handler that recalculates the mouse position and triggers a re-render.
    /// Subscribed to <see cref="CompositionTarget.Rendering"/> so it runs on the UI thread.
    /// </summary>
    /// <param name="sender">The event sender (unused).</param>
    /// <param name="e">Event arguments (unused).</param>
    private void OnRendering(object? sender, EventArgs e)
    {
        // SAFER: absolute screen position. Adorners live in a different visual tree
        // than the source control, so mouse position must be translated into THIS
        // adorner's coordinate space before rendering.
        var screenPos = MouseUtilities.GetScreenMousePosition();          // screen coordinates
        // Adorners sit in the adorner layer, so the position is worked out from the window root
        // rather than from the source control.
        var src = PresentationSource.FromVisual(this);          // works for adorners too
        // Until the adorner is in a presented window there is no root to map into, so the frame is
        // skipped.
        if (src?.RootVisual == null) return;
        var rootVisual = src.RootVisual;
        // Screen pixels are turned into root units here, which takes account of DPI scaling.
        var pointInRoot = rootVisual.PointFromScreen(screenPos);

        // The cast assumes the root visual is a UIElement, as a window is.
        _position = ((UIElement)rootVisual).TranslatePoint(pointInRoot, this);

        // Repaint with the latest position.
        InvalidateVisual();
    }

    /// <summary>
    /// Renders the translucent snapshot of the adorned element centered on the mouse cursor.
    /// </summary>
    /// <param name="drawingContext">The drawing context used by the WPF rendering pipeline.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
        // Bounds of the source control
        var descendantBounds = VisualTreeHelper.GetDescendantBounds(AdornedElement);

        // A zero-sized element would draw nothing, and the division below would center on an empty
        // rect.
        if (descendantBounds.IsEmpty || descendantBounds.Width == 0 || descendantBounds.Height == 0)
            return; // Nothing useful to draw yet.

        // Center the snapshot on the mouse position.
        var offset = new Point(
            _position.X - descendantBounds.Width / 2,
            _position.Y - descendantBounds.Height / 2);

        // Draw a translucent snapshot of the element at the cursor location.
        drawingContext.DrawRectangle(_visualBrush, null, new Rect(offset, descendantBounds.Size));
    }

    /// <summary>
    /// Detaches this adorner from <see cref="CompositionTarget.Rendering"/> to prevent
    /// memory leaks when the adorner is no longer needed.
    /// </summary>
    public void Detach()
    {
        // Important to remove the event subscription to avoid leaks.
        CompositionTarget.Rendering -= OnRendering;
    }
}

// Mouse position helper
/// <summary>
/// Helper for querying the current mouse position in screen coordinates using the Win32 API.
/// </summary>
public static class MouseUtilities
{
    /// <summary>
    /// Win32 POINT structure used by GetCursorPos.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        /// <summary>
        /// Field order must match the native POINT layout of two 32-bit ints, X then Y.
        /// </summary>
        public int X;
        public int Y;
    }

    /// <summary>
    /// Retrieves the mouse cursor position in screen coordinates.
    /// </summary>
    /// <param name="lpPoint">Receives the cursor position.</param>
    /// <returns><see langword="true"/> if successful; otherwise <see langword="false"/>.</returns>
    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT lpPoint);

    /// <summary>
    /// Gets the current mouse position in screen coordinates as a <see cref="Point"/>.
    /// </summary>
    /// <returns>The mouse position in screen space (DIPs may differ depending on DPI).</returns>
    public static Point GetScreenMousePosition()
    {
        // The return value is ignored, so on failure p stays zeroed and the point is the screen
        // origin.
        GetCursorPos(out var p);
        return new Point(p.X, p.Y);
    }
}
