/*
 * Base for settings pages: subclasses commit their edits in Apply, and SetTrackedProperty writes a
 * changed value through the given setter, sets IsModified and raises a notification under the
 * calling property's name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;

namespace ezFinder.ViewModels.Settings
{
    public abstract class SettingsViewModelBase : ObservableObject
    {
        public abstract void Apply();

        /// <summary>
        /// Nothing here sets it back to false.
        /// </summary>
        public bool IsModified { get; protected set; }

        protected void SetTrackedProperty<TModel, T>(
            T currentValue,
            T newValue,
            TModel model,
            Action<TModel, T> setter,
            [CallerMemberName] string? propertyName = null)
        {
            // Equal values are ignored, so reassigning the same value neither marks the page
            // modified nor notifies.
            if (!EqualityComparer<T>.Default.Equals(currentValue, newValue))
            {
                setter(model, newValue);
                IsModified = true;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
