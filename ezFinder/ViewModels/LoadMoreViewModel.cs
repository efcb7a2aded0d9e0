/*
 * Adds an optional load-more command to a record view model, for a list row.
 */
using System.Windows.Input;

namespace ezFinder.ViewModels
{
    public class LoadMoreViewModel : MftRecordViewModel
    {
        public ICommand LoadMoreCommand { get; }

        public LoadMoreViewModel(ICommand command = null)
        {
            LoadMoreCommand = command;
        }
    }
}
