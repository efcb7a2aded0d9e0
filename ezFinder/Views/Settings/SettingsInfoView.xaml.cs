/*
 * Settings page for app information, backed by its own view model. A button opens the version
 * details in a separate window.
 */
using ezFinder.Services;
using ezFinder.ViewModels.Settings;
using ezFinder.Views.Informations;
using System.Windows;
using System.Windows.Controls;

namespace ezFinder.Views.Settings;

public partial class SettingsInfoView : UserControl
{
    private readonly Models.SettingModel _setting = SettingManager.Instance.Setting;

    public SettingsInfoView()
    {
        InitializeComponent();

        DataContext = new SettingsInfoViewModel();
    }

    /// <summary>
    /// The version view is wrapped in the information window and shown modelessly. It is owned by
    /// the hosting window when one exists, so it stays above that window.
    /// </summary>
    private void Version_Info_Button_Click(object sender, RoutedEventArgs e)
    {
        var versionView = new VersionView();
        var informationsView = new InformationsView(versionView, "");

        var parentWindow = Window.GetWindow(this);
        if (parentWindow != null)
        {
            informationsView.Owner = parentWindow;
        }

        informationsView.Show();
    }
}
