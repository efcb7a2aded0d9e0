using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ezFinder.Converters;

/// <summary>
/// Inverts the <see cref="bool"/> to <see cref="Visibility"/> conversion.
/// True maps to <see cref="Visibility.Collapsed"/>; False maps to <see cref="Visibility.Visible"/>.
/// </summary>
public class BoolToVisibilityInverseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or a non-bool value shows the element, the mirror of the plain converter's
        // collapse.
        return value is true ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Hidden also counts as true here, since anything other than Visible maps back to true.
        return value is Visibility vis && vis != Visibility.Visible;
    }
}
