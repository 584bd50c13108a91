/*
 * Builds a display name of the form "Конфигурация N" from a configuration's 1-based position in an
 * ItemsControl's ItemsSource. The single-value form takes the ItemsControl as the converter
 * parameter. The multi-value form takes it as the second bound value and delegates to the
 * single-value form. Converting back is not supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ControlPanel
{
    public sealed class ConfigurationFriendlyNameConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be an ItemsControl. A value that is not a configuration, or an
            // ItemsSource that is not an ObservableCollection of configurations, yields null.
            if (value is not ConfigurationViewModel configuration ||
                ((ItemsControl)parameter).ItemsSource is not ObservableCollection<ConfigurationViewModel> configurations)
            {
                return null;
            }

            // Index 0 becomes "Конфигурация 1"; an item missing from the list gives -1 and so
            // "Конфигурация 0".
            var index = configurations.IndexOf(configuration);

            return $"Конфигурация {index + 1}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Values are the configuration and the ItemsControl listing it, as an item template reaches
        /// it (its ancestor); until the ancestor is found the name is null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values[1] is ItemsControl itemsControl ? Convert(values[0], targetType, itemsControl, culture) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
