/*
 * Shows a user control supplied by the caller inside a window with a title. The user can drag the
 * window by the mouse, minimize it or close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ezFinder.Views.Informations
{
    public partial class InformationsView : Window
    {
        public InformationsView(UserControl contentView, string title = "")
        {
            InitializeComponent();

            InformationContent.Content = contentView;

            tbInfoTitle.Text = title;
            // A non-empty title hides the minimize button. An empty title, which is the default,
            // leaves the button's visibility unchanged.
            if (!string.IsNullOrEmpty(title))
                btnMinimize.Visibility = Visibility.Collapsed;
        }

        #region ====== Function ======
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only runs while the left button is still down.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Minimized_Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
