/*
 * Main window code-behind that supports dragging and brings itself to the front once rendered.
 */
using System.Windows;
using System.Windows.Input;

namespace Bootstrapper.View;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
        // Setting then clearing Topmost raises the window once without pinning it above others.
        Topmost = true;
        Topmost = false;
    }
}
