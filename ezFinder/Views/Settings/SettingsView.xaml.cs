/*
 * Hosts a settings window with a menu that swaps in the general, command, shortcut and info pages,
 * plus buttons to reset, save, close, minimize or open a contact page. The four view models are
 * created once per window and handed to each freshly built page, so edits survive switching pages
 * until they are saved or discarded. Saving, and closing with unsaved edits after a yes answer,
 * both apply every model, write the settings through SettingManager and rebuild the shortcut key
 * hook, then close with DialogResult true. Other closes report false.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ezFinder.Services;
using ezFinder.Utils;
using ezFinder.ViewModels.Settings;
using Fenravik.Core.Utils;
using Fenravik.Core.Wpf.Services;

namespace ezFinder.Views.Settings
{
    public partial class SettingsView : Window
    {
        // ViewModel
        private SettingsGeneralViewModel _viewGeneralModel = new SettingsGeneralViewModel();
        private SettingsCommandViewModel _viewCommandModel = new SettingsCommandViewModel();
        private SettingsShortcutViewModel _viewShortcutModel = new SettingsShortcutViewModel();
        private SettingsInfoViewModel _viewInfoModel = new SettingsInfoViewModel();

        public SettingsView()
        {
            InitializeComponent();

            // The window binds to the general model; each page gets its own DataContext in
            // OnMenuChanged.
            DataContext = _viewGeneralModel;

            // Selecting index 0 starts the window on the general page, which OnMenuChanged builds.
            MenuList.SelectedIndex = 0;
        }

        #region ====== Function ======
        private void OnMenuChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selection builds a new page view, and only its model instance is reused; an
            // index outside 0 to 3, such as -1 when nothing is selected, keeps the current page.
            if (MenuList.SelectedIndex == 0)
            {
                SettingContent.Content = new SettingsGeneralView
                {
                    DataContext = _viewGeneralModel
                };
            }

            if (MenuList.SelectedIndex == 1)
            {
                SettingContent.Content = new SettingsCommandView
                {
                    DataContext = _viewCommandModel
                };
            }

            if (MenuList.SelectedIndex == 2)
            {
                // This DataContext overrides the one set by SettingsShortcutView's constructor, so
                // the page edits the window's shared model.
                SettingContent.Content = new SettingsShortcutView
                {
                    DataContext = _viewShortcutModel
                };
            }

            if (MenuList.SelectedIndex == 3)
            {
                SettingContent.Content = new SettingsInfoView
                {
                    DataContext = _viewInfoModel
                };
            }
        }

        private void Contact_Us_Button_Click(object sender, RoutedEventArgs e)
        {
            // The path is built from the UI culture name, so "en-US" gives the segments "/en-US"
            // and "/contact/inquiry"; UseShellExecute lets the shell open the URL with its default
            // handler.
            Process.Start(new ProcessStartInfo(UrlUtil.GetFrontPageUrl(["/" + System.Globalization.CultureInfo.CurrentUICulture.Name, "/contact/inquiry"]))
            {
                UseShellExecute = true
            });
        }

        private void Settings_Reset_Button_Click(object sender, RoutedEventArgs e)
        {
            var question = new CustomMessageBox()
            {
                ShowMsgTitle = false,
                MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Msg_Reset_Question"),
                ShowCancelButton = true,
                Owner = this
            };
            question.ShowDialog();

            if (question.Result == true)
            {
                // Stored settings are reset first, and then each model's Reset runs; SaveSetting
                // and ReinitHook are not called, and the window stays open.
                SettingManager.Instance.ResetToDefault();

                // 重新設定ViewModel
                _viewGeneralModel.Reset();

                _viewCommandModel.Reset();

                _viewShortcutModel.Reset();

                _viewInfoModel.Reset();

                var complete = new CustomMessageBox()
                {
                    ShowMsgTitle = false,
                    MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Msg_Reset_Complete"),
                    ShowCancelButton = false,
                    Owner = this
                };
                complete.ShowDialog();
            }
        }

        private void Settings_Save_Button_Click(object sender, RoutedEventArgs e)
        {
            var question = new CustomMessageBox()
            {
                ShowMsgTitle = false,
                MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Msg_Save_Question"),
                ShowCancelButton = true,
                Owner = this
            };
            question.ShowDialog();

            if (question.Result == true)
            {
                // Update data
                _viewGeneralModel.Apply();

                _viewCommandModel.Apply();

                _viewShortcutModel.Apply();

                _viewInfoModel.Apply();

                // The models apply their edits before SaveSetting writes, and ReinitHook runs only
                // after the write.
                SettingManager.Instance.SaveSetting();

                ShortcutKeyHook.ReinitHook();

                var complete = new CustomMessageBox()
                {
                    ShowMsgTitle = false,
                    MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Msg_Save_Complete"),
                    ShowCancelButton = false,
                    Owner = this
                };
                complete.ShowDialog();

                // DialogResult true tells the caller of ShowDialog that the settings were saved.
                DialogResult = true;
                this.Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, so the press state is checked
            // first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Settings_Minimized_Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Settings_Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // The prompt appears only when a model reports IsModified; otherwise the window closes
            // with DialogResult false straight away.
            if (_viewGeneralModel.IsModified
                || _viewCommandModel.IsModified
                || _viewShortcutModel.IsModified
                || _viewInfoModel.IsModified)
            {
                var question = new CustomMessageBox()
                {
                    ShowMsgTitle = false,
                    MsgContent = CoreLanguageManager.Instance.GetLocalizedString("Setting_Msg_Close_Question"),
                    ShowCancelButton = true,
                    Owner = this
                };
                question.ShowDialog();

                // A yes answer saves as the save button does, but without the completion message;
                // any other answer discards the edits and closes with DialogResult false.
                if (question.Result == true)
                {
                    // Update data
                    _viewGeneralModel.Apply();

                    _viewCommandModel.Apply();

                    _viewShortcutModel.Apply();

                    _viewInfoModel.Apply();

                    // As with the save button, the hook is rebuilt after saving.
                    SettingManager.Instance.SaveSetting();
                    ShortcutKeyHook.ReinitHook();

                    DialogResult = true;
                    this.Close();
                    return;
                }
                else
                {
                    DialogResult = false;
                    this.Close();

                    return;
                }
            }

            DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
