using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ezFinder.Converters;

/// <summary>
/// Converts an enum value to a boolean indicating whether it equals the specified enum parameter.
/// Intended for two-way binding with RadioButtons:
/// - Source: enum property (e.g., ShortcutMode)
/// - Parameter: enum name string (e.g., "TabTab", "CtrlCtrl"). It also accepts enum objects.
/// </summary>
/// <remarks>
/// XAML usage example:
/// <code>
/// &lt;Window.Resources&gt;
///     &lt;local:EnumToBoolConverter x:Key="EnumToBool" /&gt;
/// &lt;/Window.Resources&gt;
/// &lt;RadioButton Content="Tab Tab"
///              IsChecked="{Binding ShortcutMode, Mode=TwoWay, Converter={StaticResource EnumToBool}, ConverterParameter=TabTab}" /&gt;
/// </code>
/// </remarks>
public class EnumToBoolConverter : IValueConverter
{
    /// <summary>
    /// Converts the enum source into a boolean.
    /// </summary>
    /// <param name="value">The bound enum value. May be <see langword="null"/>.</param>
    /// <param name="targetType">Target type (ignored).</param>
    /// <param name="parameter">The enum name (string) or enum instance to compare against.</param>
    /// <param name="culture">Culture info (ignored).</param>
    /// <returns><see langword="true"/> if the value matches the parameter; otherwise <see langword="false"/>.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Both sides are compared as names, so an enum value and a string parameter such as
        // "TabTab" match without parsing; a null value and a null parameter both become empty
        // strings and so compare equal.
        var source = value?.ToString() ?? string.Empty;
        var target = parameter?.ToString() ?? string.Empty;
        // The comparison ignores case, while ConvertBack parses with case-sensitive Enum.Parse, so
        // a parameter spelled in another case checks the button but throws when it is clicked.
        return source.Equals(target, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Converts a boolean back into an enum value.
    /// Only a <see langword="true"/> value updates the source.
    /// </summary>
    /// <param name="value">The value produced by the binding target (expected to be <see cref="bool"/>).</param>
    /// <param name="targetType">The enum type used for parsing.</param>
    /// <param name="parameter">The enum name (string) to parse.</param>
    /// <param name="culture">Culture info (ignored).</param>
    /// <returns>
    /// The parsed enum value if <paramref name="value"/> is <see langword="true"/>;
    /// otherwise <see cref="System.Windows.Data.Binding.DoNothing"/> to leave the source unchanged.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Without a parameter there is no name to parse, so the source is left alone.
        if (parameter == null)
            return Binding.DoNothing;

        // Unchecking a radio button must not write anything; only the button being checked sets
        // the enum.
        var isChecked = value is bool b && b;
        if (!isChecked)
            return Binding.DoNothing;

        // Parse the enum from the provided name
        return Enum.Parse(targetType, parameter.ToString());
    }
}
