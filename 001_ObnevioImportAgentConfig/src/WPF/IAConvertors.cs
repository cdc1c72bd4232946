/*
 * WPF value converters that map a bool or an enum value to Visibility or to a checked state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obnevio.ImportAgent.Config.WPF
{
    class IABoolToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True collapses the element and false shows it; the value must be a bool.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class IAEnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true when the bound enum equals the ConverterParameter, as for radio buttons
            // that share one property.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a checked button writes its parameter back; Binding.DoNothing keeps an
            // unchecking button from changing the source.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }

    class IAEnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed rather than Hidden, so elements that do not match take no layout space.
            return value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
