/*
 * Code-behind for a version panel that shows the current client version. On construction it sets a
 * settings info view model as the data context, waits for client metadata, and reads decrypted
 * recent update data from a local file. When that data's update mode is forced, it compares the
 * latest version against the client version. The button handlers open an update history window
 * centered over the parent window, or open terms and privacy pages in the default browser, with
 * URLs built from the current UI culture name.
 */
using ezFinder.Services;
using ezFinder.ViewModels.Settings;
using Fenravik.Core;
using Fenravik.Core.Enums;
using Fenravik.Core.Models;
using Fenravik.Core.Models.Response;
using Fenravik.Core.Services;
using Fenravik.Core.Utils;
using Fenravik.Core.Wpf.Services;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ezFinder.Views.Informations
{
    /// <summary>
    /// VersionView.xaml에 대한 상호 작용 논리
    /// </summary>
    
    public partial class VersionView : UserControl
    {
        private readonly Models.SettingModel _setting = SettingManager.Instance.Setting;
        public VersionView()
        {
            InitializeComponent();
            DataContext = new SettingsInfoViewModel();

            // Waits synchronously on the async call, so construction does not finish until the
            // metadata returns.
            var client = ClientHelper.TryGetClientMetadataAsync().GetAwaiter().GetResult();

            tbCurVersion.Text = client.Version;

            var recentUpateData = JsonUtil.GetData_Decrypt<ResponseGetUpdatorModel>(LocalPaths.RecentUpdateInfoPath);
            
            if(recentUpateData.Update_mode == UpdateModeEnum.forced)
            {
                var result = VersionUtil.IsGreater(recentUpateData.Latest_version, client.Version);
            }
        }
        private void Update_History_Button_Click(object sender, RoutedEventArgs e)
        {
            var historyView = new InformationsView(new UpdateHistoryView(), CoreLanguageManager.Instance.GetLocalizedString("Setting_Update_History"));
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                historyView.WindowStartupLocation = WindowStartupLocation.Manual;
                // Parent Left 100, Width 800 and child Width 400 give Left 300; without a parent
                // window the default startup location is kept.
                historyView.Left = parentWindow.Left + (parentWindow.Width - historyView.Width) / 2;
                historyView.Top = parentWindow.Top + (parentWindow.Height - historyView.Height) / 2;
            }
            historyView.Show();
        }
        private void Service_Button_Click(object sender, RoutedEventArgs e)
        {
            // The path starts with the culture segment, such as /ko-KR, followed by the terms
            // path; UseShellExecute lets the shell open the URL.
            var startInfo = new ProcessStartInfo
            {
                FileName = UrlUtil.GetFrontPageUrl(new[] { $"/{CultureInfo.CurrentUICulture.Name}", Urls.TermUrl }, null),
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }

        private void Privacy_Button_Click(object sender, RoutedEventArgs e)
        {
            // Same as the terms handler, but with a fixed literal path segment in place of the
            // shared constant.
            var startInfo = new ProcessStartInfo
            {
                FileName = UrlUtil.GetFrontPageUrl(new[] { $"/{CultureInfo.CurrentUICulture.Name}", "/term/1" }, null),
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }
    }
}
