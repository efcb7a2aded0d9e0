/*
 * Edits the shortcut list on an observable copy built from a clone of the stored settings.
 * ShortcutName and ShortcutKey serve as entry fields, and IsValid checks the key. Add and delete
 * change only this copy. Apply writes clones of it into both the setting model and the manager's
 * live shortcut collection, and Reset reloads it from the current settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ezFinder.Models;
using ezFinder.Services;
using Fenravik.Core.Wpf.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace ezFinder.ViewModels.Settings
{
    public partial class SettingsShortcutViewModel : SettingsViewModelBase
    {
        private readonly SettingModel _original = SettingManager.Instance.Setting;

        private SettingModel _model;
        public ObservableCollection<ShortcutItem> SettingShortcuts { get; }

        [ObservableProperty]
        private string shortcutName;

        [ObservableProperty]
        private string shortcutKey;

        public SettingsShortcutViewModel()
        {
            _model = _original.SettingClone();
            SettingShortcuts = new(_model.Shortcuts.Select(s => s.Clone()));
        }

        /// <summary>
        /// True only for one ASCII letter of either case: "k" and "K" pass, while "kk", "1" and ""
        /// fail.
        /// </summary>
        public bool IsValid
            => !string.IsNullOrWhiteSpace(ShortcutKey)
                && Regex.IsMatch(ShortcutKey, @"^[a-zA-Z]$");

        /// <summary>
        /// No duplicate-key check is made here; DeleteShortcut then removes only the first item
        /// with that key.
        /// </summary>
        public void AddShortcut(ShortcutItem item)
        {
            if (item == null) return;
            SettingShortcuts.Add(item);
            IsModified = true;
        }

        public void DeleteShortcut(ShortcutItem item)
        {
            // Keys compare as exact strings, so "k" and "K" are different shortcuts here.
            var shortcut = SettingShortcuts.FirstOrDefault(s => s.ShortcutKey == item.ShortcutKey);
            if (shortcut != null)
            {
                SettingShortcuts.Remove(shortcut);
                IsModified = true;
            }
        }

        /// <summary>
        /// IsValid is computed, so this hook on the generated ShortcutKey setter is what tells the
        /// view to re-read it.
        /// </summary>
        partial void OnShortcutKeyChanged(string value)
        {
            OnPropertyChanged(nameof(IsValid));
        }

        public override void Apply()
        {
            // _model's own list stays as cloned; only the stored setting and the manager receive
            // the edits.
            _original.Shortcuts = SettingShortcuts.Select(s => s.Clone()).ToList();

            var settingShortcuts = SettingManager.Instance.Shortcuts;
            settingShortcuts.Clear();
            foreach (var item in SettingShortcuts)
            {
                settingShortcuts.Add(item.Clone());
            }
        }

        public void Reset()
        {
            var settingClone = SettingManager.Instance.Setting.SettingClone();
            SettingShortcuts.Clear();
            foreach (var item in settingClone.Shortcuts)
            {
                SettingShortcuts.Add(item.Clone());
            }
            IsModified = true;
        }
    }
}
