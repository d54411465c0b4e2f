/*
 * Turns a boolean focus flag into a color. In text mode it gives white when focused and black
 * otherwise; in any other mode it gives the theme's main color or white.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MilaDor
{
	class FocusToColorConverter : IValueConverter
	{
		public bool IsText { get; set; }
		public bool IsBackground { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value is cast straight to bool, so a null or non-boolean binding value throws.
			if (IsText) return (bool)value ? Color.White : Color.Black;
			else return (bool)value ? Theme.MainColor : Color.White;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
