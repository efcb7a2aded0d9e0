/*
 * Code-behind for a user control bound to its own SettingsInfoViewModel, which is created anew
 * every time the control is constructed.
 */
using System.Windows.Controls;
using ezFinder.ViewModels.Settings;

namespace ezFinder.Views.Informations
{
    /// <summary>
    /// UpdateHistoryView.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateHistoryView : UserControl
    {
        public UpdateHistoryView()
        {
            InitializeComponent();

            this.DataContext = new SettingsInfoViewModel();
        }
    }
}
