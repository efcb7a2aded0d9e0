/*
 * A dialog that collects a new command from its view model. On confirm, the key is checked against
 * the commands already in SettingManager. A duplicate shows a message and keeps the dialog open.
 * Otherwise a CommandItem is built into Result and the dialog closes with DialogResult true, so
 * callers should read Result only after ShowDialog returns true.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

using ezFinder.Models;
using ezFinder.Services;
using ezFinder.ViewModels;

using Fenravik.Core.Wpf.Services;

namespace ezFinder.Views
{
    public partial class CommandDialog : Window
    {
        /// <summary>
        /// Stays null unless Confirm passes the duplicate check.
        /// </summary>
        public CommandItem? Result { get; private set; } = null;

        public CommandDialog()
        {
            InitializeComponent();
            var viewModel = new CommandDialogViewModel();
            DataContext = viewModel;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }


        /// <summary>
        /// Each typed chunk must be exactly one ASCII letter. Setting Handled to true drops digits,
        /// spaces and punctuation before they reach the box.
        /// </summary>
        private void CommandKeyBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, @"^[a-zA-Z]$");
        }


        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (CommandDialogViewModel)DataContext;

            // Both sides are trimmed, so " a" matches "a". The == comparison is case-sensitive, so
            // "A" and "a" count as different keys. A null key matches an existing command whose
            // key is null.
            string? key = viewModel.CommandKey?.Trim();

            if (SettingManager.Instance.Commands.Any(s => (s.CommandKey?.Trim() == key)))
            {
                var msg = new CustomMessageBox
                {
                    ShowMsgTitle = false,
                    MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Shortcut_Exist"),
                    ShowCancelButton = true,
                    Owner = this
                };
                // The message box's own result is ignored. Returning keeps this dialog open so the
                // key can be edited.
                msg.ShowDialog();
                return;
            }

            // The first tab (index 0) marks a URL command. CommandKey is stored untrimmed, as the
            // view model holds it.
            Result = new CommandItem
            {
                CommandName = viewModel.CommandName,
                Url = viewModel.CommandUrl,
                SearchUrl = viewModel.CommandSearchUrl,
                IsUrl = viewModel.SelectedTabIndex == 0,
                CommandKey = viewModel.CommandKey,
                IsVisible = true
            };

            // DialogResult true makes ShowDialog return true. Cancel_Click only closes, so
            // ShowDialog returns false there.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
