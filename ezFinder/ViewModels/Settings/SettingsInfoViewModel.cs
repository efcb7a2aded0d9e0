/*
 * Supplies the version number shown on the settings info page. The constructor reads the running
 * client's version and replaces it with the recorded latest version when the stored update info is
 * in Update mode and that version is greater. The page has no editable values, so Apply does
 * nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ezFinder.Models;
using ezFinder.Services;
using Fenravik.Core.Enums;
using Fenravik.Core.Models.Response;
using Fenravik.Core.Services;
using Fenravik.Core.Utils;

namespace ezFinder.ViewModels.Settings
{
    public partial class SettingsInfoViewModel : SettingsViewModelBase
    {
        private readonly SettingModel _original = SettingManager.Instance.Setting;

        private SettingModel _model;

        [ObservableProperty]
        private string versionCurrent;

        public SettingsInfoViewModel()
        {
            _model = _original.SettingClone();

            // Blocks the constructing thread until the async metadata call completes.
            var metadata = ClientHelper.TryGetClientMetadataAsync().GetAwaiter().GetResult();
            VersionCurrent = metadata.Version;

            //最新バージョンだが更新していない時は最新バージョン番号を設定
            var updateInfo = JsonUtil.GetData_Decrypt<ResponseGetUpdatorModel>(LocalPaths.RecentUpdateInfoPath);
            // Both conditions must hold: the mode must be Update and IsGreater must rank the
            // stored latest version above the running one; otherwise the running version stays.
            if (updateInfo.Update_mode == UpdateModeEnum.Update && VersionUtil.IsGreater(updateInfo.Latest_version, metadata.Version))
            {
                VersionCurrent = updateInfo.Latest_version;
            }
        }

        public override void Apply()
        {
        }

        public void Reset()
        {
            // Only marks the page as modified; no value is reloaded.
            IsModified = true;
        }
    }
}
