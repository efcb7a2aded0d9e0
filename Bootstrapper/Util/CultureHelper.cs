/*
 * Maps the current UI culture name to a font family and to the suffix of a localization file. Only
 * ko-KR, ja-JP, en-US and zh-TW have their own entries.
 */
using System.Globalization;

namespace Bootstrapper.Util
{
    static class CultureHelper
    {
        /// <summary>
        /// Any other culture, for example fr-FR, gets Segoe UI.
        /// </summary>
        public static string GetFontFamilyByCurrentUICulture() =>
            CultureInfo.CurrentUICulture.Name switch
            {
                "ko-KR" => "Malgun Gothic",
                "ja-JP" => "Yu Gothic UI",
                "en-US" => "Segoe UI",
                "zh-TW" => "Microsoft JhengHei UI",
                _ => "Segoe UI",
            };

        /// <summary>
        /// Any culture without an entry falls back to ".en-US", so an English dictionary is always
        /// loaded.
        /// </summary>
        public static string GetDynamicResourceKeyByCurrentUICulture() =>
            CultureInfo.CurrentUICulture.Name switch
            {
                "ko-KR" => ".ko-KR",
                "ja-JP" => ".ja-JP",
                "en-US" => ".en-US",
                "zh-TW" => ".zh-TW",
                _ => ".en-US",
            };
    }
}
