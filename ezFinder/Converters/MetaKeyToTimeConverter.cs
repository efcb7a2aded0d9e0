using System;
using System.Globalization;
using System.Windows.Data;

namespace ezFinder.Converters
{
    /// <summary>
    /// Converts MetaKey (usually an epoch timestamp, integer).
    /// Currently returns time formatted as a string: e.g. "2023-09-22 11:59".
    /// </summary>
    public sealed class MetaKeyToTimeConverter : IValueConverter
    {
        /// <summary>
        /// This property is not read; the format comes only from the parameter or the default in
        /// GetFormat.
        /// </summary>
        public string Format { get; set; } = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Converts an epoch-like integer to a formatted local date/time string.
        /// Supports seconds, milliseconds, or Windows FILETIME by auto-detect length.
        /// </summary>
        /// <param name="value">The bound MetaKey value (int/long/string/etc.).</param>
        /// <param name="targetType">Target type (ignored).</param>
        /// <param name="parameter">Optional format string override (e.g. "yyyy-MM-dd").</param>
        /// <param name="culture">Culture info (used for formatting).</param>
        /// <returns>A formatted date/time string or an empty string if not parseable.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return "";

            if (!TryGetInt64(value, out var b) || b <= 0)
                return "";

            try
            {
                var fmt = GetFormat(parameter);
                // The unit is guessed from the decimal digit count: 17 or more is FILETIME, 13 to
                // 16 is Unix milliseconds, 10 to 12 is Unix seconds, for example 1695383940 is ten
                // digits and read as seconds.
                var digits = b.ToString(CultureInfo.InvariantCulture).Length;

                DateTimeOffset dto;
                // Values under ten digits, which are seconds before late 2001, show as blank.
                if (digits >= 17)
                    dto = DateTimeOffset.FromFileTime(b);                 // Windows FILETIME (100ns)
                else if (digits >= 13)
                    dto = DateTimeOffset.FromUnixTimeMilliseconds(b);     // Unix ms
                else if (digits >= 10)
                    dto = DateTimeOffset.FromUnixTimeSeconds(b);          // Unix seconds
                else
                    return "";

                return dto.ToLocalTime().ToString(fmt, CultureInfo.CurrentCulture);
            }
            catch
            {
                // An out-of-range timestamp or a bad format string gives a blank instead of
                // failing the binding.
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        private static string GetFormat(object? parameter)
        {
            // 1) use ConverterParameter when provided
            if (parameter is string fmt && !string.IsNullOrWhiteSpace(fmt))
                return fmt;

            // 2) default
            return "yyyy-MM-dd HH:mm";
        }

        private static bool TryGetInt64(object o, out long v)
        {
            try
            {
                // Strings are parsed with the invariant culture, so "1,695,383,940" fails and
                // shows blank.
                v = System.Convert.ToInt64(o, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                v = 0;
                return false;
            }
        }
    }
}
