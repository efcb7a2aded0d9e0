/*
 * Settings page for general options; it loads its layout and creates its own view model.
 */
using ezFinder.ViewModels.Settings;
using System.Windows.Controls;

namespace ezFinder.Views.Settings;

public partial class SettingsGeneralView : UserControl
{
    public SettingsGeneralView()
    {
        InitializeComponent();

        DataContext = new SettingsGeneralViewModel();
    }
}
