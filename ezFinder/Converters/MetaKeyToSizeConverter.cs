/*
 * Formats a byte count as whole kilobytes with group separators, using TryGetInt64Flexible to turn
 * integers, floating values, decimals, numeric strings and other convertible values into a long; a
 * failure or non-positive result shows "0 KB".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ezFinder.Converters
{
    /// <summary>
    /// Converts MetaKey (a file size in bytes, integer).
    /// Currently returns file size in KB with thousands separators, for example: "1,234 KB".
    /// </summary>
    public sealed class MetaKeyToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!TryGetInt64Flexible(value, out var b) || b <= 0)
                return "0 KB";

            // Integer division truncates: 1,263,000 bytes gives 1233 KB, and anything under 1024
            // bytes shows 0 KB.
            long size = b/1024;
            // The separator follows the current thread culture, not the culture argument.
            return $"{size:N0} KB"; // KB with thousands separators: e.g. 1,234 KB
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        private static bool TryGetInt64Flexible(object? o, out long v)
        {
            switch (o)
            {
                case null: v = 0; return false;
                case long l: v = l; return true;
                case int i: v = i; return true;
                case short s: v = s; return true;
                case sbyte sb: v = sb; return true;
                case byte by: v = by; return true;
                case ushort us: v = us; return true;
                case uint u: v = u; return true;
                case ulong ul:
                    // A ulong above long.MaxValue would wrap negative when cast, so it counts as a
                    // failure.
                    if (ul <= long.MaxValue) { v = (long)ul; return true; }
                    v = 0; return false;

                case double d:
                    if (double.IsNaN(d) || double.IsInfinity(d)) { v = 0; return false; }
                    // Truncates toward zero, so 1536.9 becomes 1536.
                    v = (long)d; // truncation
                    return true;

                case float f:
                    if (float.IsNaN(f) || float.IsInfinity(f)) { v = 0; return false; }
                    v = (long)f;
                    return true;

                case decimal m:
                    // The range check comes first because casting an out-of-range decimal throws.
                    if (m > long.MaxValue || m < long.MinValue) { v = 0; return false; }
                    v = (long)m;
                    return true;

                // Invariant culture means "1,024" fails here and falls through to the default
                // case, where it is also rejected.
                case string s when long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lv):
                    v = lv; return true;

                default:
                    try
                    {
                        // Convert.ToInt64 throws for unsupported or out-of-range input; the catch
                        // turns that into false.
                        v = System.Convert.ToInt64(o, CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch { v = 0; return false; }
            }
        }
    }
}
