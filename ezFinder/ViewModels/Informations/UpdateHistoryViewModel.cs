/*
 * Empty observable view model with no properties or commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ezFinder.ViewModels.Informations
{
    public class UpdateHistoryViewModel : ObservableObject
    {
    }
}
