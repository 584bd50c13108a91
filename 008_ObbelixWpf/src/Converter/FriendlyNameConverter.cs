using System;
using System.Globalization;
using System.Windows.Data;

// The namespace is the one the device views' XAML declares for this converter.
namespace Obbelix.Helpers.Wpf.Converter
{
    /// <summary>
    /// Shows an enum value by its friendly name (<see cref="EnumHelper.FriendlyName(object)"/>).
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public sealed class FriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not set yet shows nothing.
            return value == null ? null : EnumHelper.FriendlyName(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
