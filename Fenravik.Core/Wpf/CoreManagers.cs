/*
 * Holds process-wide WPF language and theme state through static singletons. Dictionaries are
 * registered per culture first. ChangeLocalized then swaps the current one into the application's
 * merged resources, and GetLocalizedString reads from it.
 */
using System.Globalization;
using System.Windows;
using Fenravik.Core.Wpf.Enums;

namespace Fenravik.Core.Wpf.Enums
{
    public enum CoreThemeEnum
    {
        Light,
        Dark,
    }
}

namespace Fenravik.Core.Wpf.Services
{
    /// <summary>
    /// Keeps a string dictionary per culture; the current one is merged into the application's
    /// resources.
    /// </summary>
    public class CoreLanguageManager
    {
        public static CoreLanguageManager Instance { get; } = new();

        private readonly Dictionary<string, ResourceDictionary> _resources = new();
        private ResourceDictionary? _current;

        public void AddLocalizedResource(string culture, ResourceDictionary dictionary)
        {
            // Registering a culture again replaces its dictionary. If that culture is already
            // current, the old dictionary stays merged until the next ChangeLocalized.
            _resources[culture] = dictionary;
        }

        public void ChangeLocalized(string culture)
        {
            // An unregistered culture leaves the resources, the current dictionary and the UI
            // culture unchanged.
            if (!_resources.TryGetValue(culture, out var dictionary))
                return;

            var merged = Application.Current?.Resources.MergedDictionaries;
            if (merged != null)
            {
                // Removing the previous dictionary keeps only one language merged, so its keys
                // cannot shadow the new one's. Without an Application, only _current is updated.
                if (_current != null)
                    merged.Remove(_current);
                merged.Add(dictionary);
            }
            _current = dictionary;
            // Sets the UI culture for this thread and the default for threads created later.
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
        }

        /// <summary>
        /// A key missing from the current dictionary gives the key itself.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            // A key whose value is not a string also gives the key back.
            return _current?[key] as string ?? key;
        }
    }

    public class CoreThemeManager
    {
        public static CoreThemeManager Instance { get; } = new();

        public CoreThemeEnum CurrentTheme { get; private set; }

        /// <summary>
        /// Only records the theme; no resources are changed here.
        /// </summary>
        public void ChangeTheme(CoreThemeEnum theme)
        {
            CurrentTheme = theme;
        }
    }
}
