/*
 * Maps a boolean selection flag to a highlight colour for one-way bindings.
 */
using System;
using Xamarin.Forms;

namespace MilaDor
{
    class UserAnswerToSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws on this cast.
            return (bool)value ? Color.FromHex("#5694AE") : Color.DarkGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
