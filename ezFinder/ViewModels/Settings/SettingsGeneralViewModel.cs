/*
 * Holds the general display and search options on a clone of the stored settings. Each setter
 * writes to the clone through SetTrackedProperty, which flags IsModified and notifies only on a
 * real change. Apply copies the five values back to the stored setting and then switches the
 * application language through two managers. Reset pulls the current stored values back in through
 * the same setters.
 */
using ezFinder.Models;
using ezFinder.Services;
using ezFinder.Utils;
using Fenravik.Core.Wpf.Services;

namespace ezFinder.ViewModels.Settings
{
    public class SettingsGeneralViewModel : SettingsViewModelBase
    {
        private readonly SettingModel _original = SettingManager.Instance.Setting;

        private SettingModel _model;

        public SettingsGeneralViewModel()
        {
            _model = _original.SettingClone();
        }

        public string Language
        {
            get => _model.Language;
            // The lambda's m is the same _model passed as the model argument.
            set => SetTrackedProperty(_model.Language, value, _model, (m, v) => m.Language = v);
        }

        public bool ShowHiddenFiles
        {
            get => _model.ShowHiddenFiles;
            set => SetTrackedProperty(_model.ShowHiddenFiles, value, _model, (m, v) => m.ShowHiddenFiles = v);
        }

        public bool ShowWebSearch
        {
            get => _model.ShowWebSearch;
            set => SetTrackedProperty(_model.ShowWebSearch, value, _model, (m, v) => m.ShowWebSearch = v);
        }

        public bool ShowPreview
        {
            get => _model.ShowPreview;
            set => SetTrackedProperty(_model.ShowPreview, value, _model, (m, v) => m.ShowPreview = v);
        }

        public bool IsCaseSensitive
        {
            get => _model.IsCaseSensitive;
            set => SetTrackedProperty(_model.IsCaseSensitive, value, _model, (m, v) => m.IsCaseSensitive = v);
        }

        public override void Apply()
        {
            _original.Language = _model.Language;
            _original.ShowHiddenFiles = _model.ShowHiddenFiles;
            _original.ShowWebSearch = _model.ShowWebSearch;
            _original.ShowPreview = _model.ShowPreview;
            _original.IsCaseSensitive = _model.IsCaseSensitive;

            // Both language managers are called after the value is stored, so each receives the
            // applied language; they run on every Apply, even when the language did not change.
            LanguageManager.LocalLanguage(_original.Language);
            CoreLanguageManager.Instance.ChangeLocalized(_original.Language);
        }

        public void Reset()
        {
            var settingClone = SettingManager.Instance.Setting.SettingClone();
            // Assigning through the properties notifies the view for each value that differs;
            // IsModified is then forced true even when none differed.
            Language = settingClone.Language;
            ShowHiddenFiles = settingClone.ShowHiddenFiles;
            ShowWebSearch = settingClone.ShowWebSearch;
            ShowPreview = settingClone.ShowPreview;
            IsCaseSensitive = settingClone.IsCaseSensitive;
            IsModified = true;
        }
    }
}
