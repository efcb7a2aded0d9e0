using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ezFinder.Converters;

/// <summary>
/// Converts a <see cref="bool"/> value to a <see cref="Visibility"/> value.
/// True maps to <see cref="Visibility.Visible"/>; False maps to <see cref="Visibility.Collapsed"/>.
/// </summary>
public class BoolToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Converts a <see cref="bool"/> into <see cref="Visibility"/>.
    /// </summary>
    /// <param name="value">The bound value expected to be a <see cref="bool"/>.</param>
    /// <param name="targetType">The target type (ignored).</param>
    /// <param name="parameter">Optional parameter (ignored).</param>
    /// <param name="culture">Culture info (ignored).</param>
    /// <returns>
    /// <see cref="Visibility.Visible"/> when value is <see langword="true"/>;
    /// otherwise <see cref="Visibility.Collapsed"/>.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed true counts as true, so null or any non-bool value collapses the element
        // instead of throwing.
        return value is true ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Converts a <see cref="Visibility"/> back into a <see cref="bool"/>.
    /// </summary>
    /// <param name="value">The value expected to be a <see cref="Visibility"/>.</param>
    /// <param name="targetType">The target type (ignored).</param>
    /// <param name="parameter">Optional parameter (ignored).</param>
    /// <param name="culture">Culture info (ignored).</param>
    /// <returns><see langword="true"/> if <see cref="Visibility.Visible"/>; otherwise <see langword="false"/>.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Hidden and Collapsed both map back to false, so a round trip cannot recover which hidden
        // state was set.
        return (value is Visibility vis) && (vis == Visibility.Visible);
    }
}
