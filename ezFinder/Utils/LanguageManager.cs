  /*
   * Registers the app's four localization resource dictionaries with the shared language manager,
   * turns stored language values into one of four culture tags and saves that choice to settings,
   * and switches theme and language before the login kit sets up its resources. The tags used
   * here, ko-KR, en-US, ja-JP and zh-TW, are the keys the dictionaries are added under, so a tag
   * saved by LocalLanguage or MigrationLanguage names a registered dictionary.
   */
  using System.Collections.Generic;
  using System.Windows;
  using Fenravik.Core.LoginKit.Services;
  using Fenravik.Core.Wpf.Enums;
  using Fenravik.Core.Wpf.Services;
  using ezFinder.Services;

  namespace ezFinder.Utils;

  public class LanguageManager
  {
      /// <summary>
      /// Maps two-letter codes to culture tags, using the same pairs as the switch in
      /// MigrationLanguage, so zh maps to zh-TW.
      /// </summary>
      public static readonly Dictionary<string, string> LanguageCultureMap = new()
      {
          { "en", "en-US" },
          { "ko", "ko-KR" },
          { "ja", "ja-JP" },
          { "zh", "zh-TW" },
      };

      // 언어 초기화
      public static void InitLanguage()
      {
          // Each pack URI points at a XAML dictionary built into the ezFinder assembly, and each
          // dictionary is registered below under the culture tag its file name carries.
          var koKRDic = new ResourceDictionary() { Source = new System.Uri(
              "pack://application:,,,/ezFinder;component/Resources/Languages/Localization.ko-KR.xaml", System.UriKind.Absolute) };
          var enUSDic = new ResourceDictionary() { Source = new System.Uri(
              "pack://application:,,,/ezFinder;component/Resources/Languages/Localization.en-US.xaml", System.UriKind.Absolute) };
          var jaJPDic = new ResourceDictionary() { Source = new System.Uri(
              "pack://application:,,,/ezFinder;component/Resources/Languages/Localization.ja-JP.xaml", System.UriKind.Absolute) };
          var zhTWDic = new ResourceDictionary() { Source = new System.Uri(
              "pack://application:,,,/ezFinder;component/Resources/Languages/Localization.zh-TW.xaml", System.UriKind.Absolute) };

          CoreLanguageManager.Instance.AddLocalizedResource("ko-KR", koKRDic);
          CoreLanguageManager.Instance.AddLocalizedResource("en-US", enUSDic);
          CoreLanguageManager.Instance.AddLocalizedResource("ja-JP", jaJPDic);
          CoreLanguageManager.Instance.AddLocalizedResource("zh-TW", zhTWDic);
      }

      public static string LocalLanguage(string settingLang)
      {
          string strCulture = "en-US"; // 기본값.

          // Any value other than the four known tags falls to en-US, including null, which reaches
          // the default branch; for example "fr-FR" is saved and returned as "en-US".
          switch (settingLang)
          {
              case "ko-KR":
                  strCulture = "ko-KR";
                  break;
              case "ja-JP":
                  strCulture = "ja-JP";
                  break;
              case "zh-TW":
                  strCulture = "zh-TW";
                  break;
              case "en-US":
                  strCulture = "en-US";
                  break;
              default:
                  strCulture = "en-US";
                  break;
          }

          SettingManager.Instance.Setting.Language = strCulture;
          SettingManager.Instance.SaveSetting();

          return strCulture;
      }

      public static void MigrationLanguage(string settingLang)
      {
          string strCulture = "en-US"; // 기본값.

          switch (settingLang)
          {
              case "ko":
                  strCulture = "ko-KR";
                  break;
              case "ja":
                  strCulture = "ja-JP";
                  break;
              case "en":
                  strCulture = "en-US";
                  break;
              case "zh":
                  strCulture = "zh-TW";
                  break;
              // An unknown code leaves the stored language untouched and saves nothing, unlike
              // LocalLanguage, which always writes en-US.
              default:
                  return;
          }
          SettingManager.Instance.Setting.Language = strCulture;
          SettingManager.Instance.SaveSetting();
      }


      public static void InitLoginLanguage(string language, CoreThemeEnum theme)
      {
          // Theme and language are switched first, and the login kit initializes its resources
          // only after both have changed.
          CoreThemeManager.Instance.ChangeTheme(theme);
          CoreLanguageManager.Instance.ChangeLocalized(language);

          LoginKitManager.Instance.InitializeResource();
      }
  }
