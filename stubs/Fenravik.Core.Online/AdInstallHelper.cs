// Stand-in for the maker's ad service, which is not rebuilt here: it offers no ad, so nothing is
// downloaded or installed.
namespace Fenravik.Core.Models.Response
{
    public class ResponseGetAdInstallSettingModel
    {
        public bool Is_show_agreement { get; set; }

        public string Ad_url { get; set; } = string.Empty;
    }
}

namespace Fenravik.Core.Services
{
    using Fenravik.Core.Models.Response;

    public static class AdInstallHelper
    {
        public static Task<ResponseGetAdInstallSettingModel?> GetAdInstallSettingAsync(string? programName, string bundleVersion, string partnerCode)
        {
            return Task.FromResult<ResponseGetAdInstallSettingModel?>(new ResponseGetAdInstallSettingModel { Is_show_agreement = false });
        }

        public static Task<string> DownloadAdAsync(string url)
        {
            return Task.FromResult(string.Empty);
        }

        public static Task InstallAdAsync(string url)
        {
            return Task.CompletedTask;
        }
    }
}
