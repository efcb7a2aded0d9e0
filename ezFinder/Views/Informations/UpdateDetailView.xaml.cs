/*
 * Code-behind for a user control whose bindings resolve against a new SettingsInfoViewModel
 * created for each instance.
 */
using System.Windows.Controls;
using ezFinder.ViewModels.Settings;

namespace ezFinder.Views.Informations
{
    /// <summary>
    /// UpdateDetailView.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateDetailView : UserControl
    {
        public UpdateDetailView()
        {
            InitializeComponent();

            this.DataContext = new SettingsInfoViewModel();
        }
    }
}
