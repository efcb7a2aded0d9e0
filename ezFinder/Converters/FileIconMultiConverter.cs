using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using ezFinder.Utils;

namespace ezFinder.Converters
{
    /// <summary>
    /// Resolves a shell icon for a result row, returning null on any failure so a bad path only
    /// leaves the image empty.
    /// </summary>
    public sealed class FileIconMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// IMultiValueConverter implementation.
        /// values[0] = file path (string) — may be a directory or a file
        /// values[1] = optional text (string) — e.g. search token
        /// values[2] = bool — show shortcut overlay if true
        /// parameter = icon size as string
        /// </summary>
        public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            try
            {
                var path  = values[0] as string ?? string.Empty;
                var text = values[1] as string ?? string.Empty;
                // The overlay flag is read but not passed on, and a two-value binding is accepted.
                var showOverlay = values.Length >= 3 && values[2] is bool b && b;

                // Determine full path to probe icon
                string fullPathToProbe;
                // The text is appended only when the path does not already end with it, for
                // example "C:\\Docs" plus "a.txt" probes "C:\\Docs\\a.txt", while
                // "C:\\Docs\\a.txt" plus "a.txt" stays as is.
                if (!string.IsNullOrEmpty(text) && !path.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    // If binder provided text that's not already part of path, combine for probing icon
                    fullPathToProbe = System.IO.Path.Combine(path, text);
                }
                else
                {
                    fullPathToProbe = path;
                }

                // Determine size
                int size = 32;
                // A missing or non-numeric parameter keeps the 32 pixel default.
                if (parameter is string s && int.TryParse(s, out var p)) size = p;

                // Request the auto icon (directory -> folder icon; file -> specific icon)
                return FileManager.GetShellIconAuto(fullPathToProbe, size);
            }
            catch
            {
                // Fewer than two values or a shell failure ends up here, and the image shows
                // nothing.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
