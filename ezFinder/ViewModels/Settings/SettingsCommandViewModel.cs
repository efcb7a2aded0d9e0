/*
 * Edits the command list and its show flag on a private clone of the stored settings, so the
 * stored settings are left alone until Apply. Apply writes clones of the edited commands into both
 * the setting model and the manager's live command collection. It then deletes the icon files of
 * removed commands that no remaining command still points to. Reset reloads everything from the
 * current settings and drops pending icon deletions.
 */
using ezFinder.Models;
using ezFinder.Services;
using ezFinder.Utils;
using Fenravik.Core.Wpf.Services;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ezFinder.ViewModels.Settings
{
    public class SettingsCommandViewModel : SettingsViewModelBase
    {
        private readonly SettingModel _original = SettingManager.Instance.Setting;

        private SettingModel _model;
        public ObservableCollection<CommandItem> SettingCommands { get; }
        /// <summary>
        /// Removed commands wait here until Apply, so a removal that is never applied deletes no
        /// file.
        /// </summary>
        private readonly List<CommandItem> _pendingIconDeletes = new();

        public SettingsCommandViewModel()
        {
            _model = _original.SettingClone();
            SettingCommands = new(_model.Commands.Select(s => s.Clone()));
        }

        public bool ShowCommands
        {
            get => _model.ShowCommands;
            set => SetTrackedProperty(_model.ShowCommands, value, _model, (m, v) => _model.ShowCommands = v);
        }

        public void AddCommand(CommandItem item)
        {
            if (item == null) return;
            SettingCommands.Add(item);
            IsModified = true;
        }

        public void DeleteCommand(CommandItem item)
        {
            // Matches by name, Url and key together rather than by reference, so an equal copy
            // still finds its entry; with duplicates, each call removes only the first match.
            var command = SettingCommands.FirstOrDefault(s => s.CommandName == item.CommandName && s.Url == item.Url && s.CommandKey == item.CommandKey);
            if (command != null)
            {
                SettingCommands.Remove(command);
                _pendingIconDeletes.Add(command);
                IsModified = true;
            }
        }

        private void TryDeleteIconFile(CommandItem item)
        {
            // Only local file paths are deleted; URL commands and blank paths are skipped.
            if (item.IsUrl || string.IsNullOrWhiteSpace(item.Url))
                return;

            var iconPath = item.Url;
            // Another command pointing at the same path keeps the file alive, compared
            // case-insensitively, so C:\icons\a.png and c:\Icons\A.png count as one file.
            var stillInUse = SettingCommands.Any(s => s != item
                && string.Equals(s.Url, iconPath, StringComparison.OrdinalIgnoreCase));

            if (stillInUse)
                return;

            // Any error while deleting, such as a locked file, is caught, so Apply still finishes.
            try
            {
                if (File.Exists(iconPath))
                    File.Delete(iconPath);
            }
            catch (Exception)
            {
            }
        }

        public override void Apply()
        {
            _original.ShowCommands = _model.ShowCommands;
            // Each target gets its own Clone of every item rather than the instances this view
            // keeps editing.
            _original.Commands = SettingCommands.Select(s => s.Clone()).ToList();

            var settingCommands = SettingManager.Instance.Commands;
            settingCommands.Clear();
            foreach (var item in SettingCommands)
            {
                settingCommands.Add(item.Clone());
            }

            // Deletion runs after the new list is stored, and its in-use check sees
            // SettingCommands, which by now no longer holds the removed items.
            foreach (var item in _pendingIconDeletes)
            {
                TryDeleteIconFile(item);
            }

            _pendingIconDeletes.Clear();
        }

        public void Reset()
        {
            var settingClone = SettingManager.Instance.Setting.SettingClone();
            // Going through the property notifies the view on a change, while IsModified is set
            // afterwards anyway because the list reload is not tracked.
            ShowCommands = settingClone.ShowCommands;
            SettingCommands.Clear();
            foreach (var item in settingClone.Commands)
            {
                SettingCommands.Add(item.Clone());
            }
            _pendingIconDeletes.Clear();
            IsModified = true;
        }
    }
}
