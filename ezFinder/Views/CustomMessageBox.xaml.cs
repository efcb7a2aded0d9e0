/*
 * A message window bound to itself, so its XAML reads the title, content and button flags set
 * before it is shown. Confirm sets Result to true. Cancel and the close button both set it to
 * false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ezFinder.Views
{
    public partial class CustomMessageBox : Window
    {
        public string? MsgTitle { get; set; } = null;
        public string? MsgContent { get; set; } = null;
        /// <summary>
        /// Stays null if the window closes without any of the three buttons, for example through a
        /// system close.
        /// </summary>
        public bool? Result { get; private set; } = null;
        public bool ShowMsgTitle { get; set; } = true;
        public bool ShowCancelButton { get; set; } = true;

        public CustomMessageBox()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Lets the window be dragged with the mouse. DragMove needs the left button to be held
        /// down, hence the pressed check.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Msg_Confirm_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void Msg_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false ;
            Close();
        }

        private void Msg_Close_Click(object sender, RoutedEventArgs e)
        {
            Result = false ;
            Close();
        }
    }
}
