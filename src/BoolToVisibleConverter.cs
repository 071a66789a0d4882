/*
 * Maps a bool to visibility and back, for WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlneVel
{
    /// <summary>
    /// Turns true into Visibility.Visible and false into Visibility.Collapsed.
    /// </summary>
    public class BoolToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value throws here.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
