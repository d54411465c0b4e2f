/*
 * Provides attached string properties that set a view's Margin, WidthRequest and HeightRequest,
 * plus an IsOval flag for BoxView corners. The absolute variants take numbers in points or
 * percentages of the screen. The relative variants take design units, which are multiplied by the
 * ratio of the screen to a 375 by 670 design. Screen size in points comes from the main display
 * and is computed once when the type initializes. Each change callback ignores objects that are
 * not a View, parses the new string and writes the result straight to the view.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Services
{
    public static class Sizing
    {
        /// <summary>
        /// Fixed at type initialization, so later changes to the display, such as rotation, are not
        /// reflected here.
        /// </summary>
        public static double WidthInPoints { get; }
        public static double HeightInPoints { get; }

        /// <summary>
        /// ScaleX and ScaleY read this on every parse, so changing it affects only values parsed
        /// afterward, not margins or sizes already applied.
        /// </summary>
        public static double DefaultRelativeWidth { get; set; } = 375.0;
        public static double DefaultRelativeHeight { get; set; } = 670.0;

        // Bindable Properties
        public static readonly BindableProperty MarginProperty = BindableProperty.CreateAttached(
            "Margin", typeof(string), typeof(Sizing), null, BindingMode.OneWay, null, OnMarginChanged);

        public static readonly BindableProperty MarginRelativeProperty = BindableProperty.CreateAttached(
            "MarginRelative", typeof(string), typeof(Sizing), null, BindingMode.OneWay, null, OnMarginRelativeChanged);

        public static readonly BindableProperty SizeProperty = BindableProperty.CreateAttached(
            "Size", typeof(string), typeof(Sizing), null, BindingMode.OneWay, null, OnSizeChanged);

        public static readonly BindableProperty SizeRelativeProperty = BindableProperty.CreateAttached(
            "SizeRelative", typeof(string), typeof(Sizing), null, BindingMode.OneWay, null, OnSizeRelativeChanged);

        public static readonly BindableProperty IsOvalProperty = BindableProperty.CreateAttached(
            "IsOval", typeof(bool), typeof(Sizing), null, BindingMode.OneWay, null, OnIsOvalChanged);

        static Sizing()
        {
            // Width and Height are in pixels; dividing by Density converts them to the
            // device-independent points that Xamarin.Forms layouts use.
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            WidthInPoints = displayInfo.Width / displayInfo.Density;
            HeightInPoints = displayInfo.Height / displayInfo.Density;
        }

        // Margin
        public static string GetMargin(BindableObject view) => (string)view.GetValue(MarginProperty);

        public static void SetMargin(BindableObject view, string margin) => view.SetValue(MarginProperty, margin);

        private static void OnMarginChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not View view)
                return;

            view.Margin = ParseMargin((string)newValue);
        }

        /// <summary>
        /// Parts map in Thickness order: left, top, right, bottom. Missing parts stay 0, so "8,4"
        /// gives (8,4,0,0), and more than four parts throws IndexOutOfRangeException. Percentages
        /// use screen width for even positions and screen height for odd ones: on a 400 by 800
        /// screen, "10,5%,10,0" gives (10,40,10,0).
        /// </summary>
        private static Thickness ParseMargin(string value)
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Convert absolute sizes to density-independent units
            var screenWidth = displayInfo.Width / displayInfo.Density;
            var screenHeight = displayInfo.Height / displayInfo.Density;

            // RemoveEmptyEntries drops empty parts, so "10,,5" shifts 5 into the top position
            // rather than the right one.
            var parts = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            double[] margins = new double[4];

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i].Trim();
                if (!part.Contains("%"))
                    margins[i] = double.Parse(part, CultureInfo.InvariantCulture);
                else
                {
                    var percent = double.Parse(part.Replace("%", ""), CultureInfo.InvariantCulture);
                    if (i % 2 == 0) // Width (left, right)
                        margins[i] = percent / 100.0 * screenWidth;
                    else // Height (top, bottom)
                        margins[i] = percent / 100.0 * screenHeight;
                }
            }

            return new Thickness(margins[0], margins[1], margins[2], margins[3]);
        }

        // Margin Relative
        public static string GetMarginRelative(BindableObject view) => (string)view.GetValue(MarginRelativeProperty);

        public static void SetMarginRelative(BindableObject view, string margin) => view.SetValue(MarginRelativeProperty, margin);

        private static double ScaleX => WidthInPoints / DefaultRelativeWidth;
        private static double ScaleY => HeightInPoints / DefaultRelativeHeight;

        private static void OnMarginRelativeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not View view)
                return;

            view.Margin = ParseMarginRelative((string)newValue);
        }

        /// <summary>
        /// Every part must be a plain number with no percent sign. Positive values are scaled by
        /// ScaleX for left and right and by ScaleY for top and bottom. On a 414 by 896 point
        /// screen, "20,10" gives left 20 × 1.104 = 22.08 and top 10 × 1.337 ≈ 13.37, with right and
        /// bottom 0.
        /// </summary>
        private static Thickness ParseMarginRelative(string value)
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Convert absolute sizes to density-independent units
            var screenWidth = displayInfo.Width / displayInfo.Density;
            var screenHeight = displayInfo.Height / displayInfo.Density;

            var parts = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            double[] margins = new double[4];

            for (int i = 0; i < parts.Length; i++)
            {
                var part = double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);

                // Zero and negative values bypass scaling, so -1 stays -1 instead of becoming a
                // scaled negative.
                if (part <= 0)
                    margins[i] = part; // Fix for -1 issue
                else if (i % 2 == 0) // Width (left, right)
                    margins[i] = part * ScaleX;
                else // Height (top, bottom)
                    margins[i] = part * ScaleY;
            }
            return new Thickness(margins[0], margins[1], margins[2], margins[3]);
        }

        // Size
        public static string GetSize(BindableObject view) => (string)view.GetValue(SizeProperty);

        public static void SetSize(BindableObject view, string Size) => view.SetValue(SizeProperty, Size);

        private static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not View view)
                return;

            // Blank input comes back as (-1,-1), and -1 is the request value Xamarin.Forms treats
            // as unset.
            var (width, height) = ParseSize((string)newValue);
            view.WidthRequest = width;
            view.HeightRequest = height;
        }

        /// <summary>
        /// Requires exactly two parts; blank input or any other count yields (-1,-1). Percentages
        /// use WidthInPoints for the first part and HeightInPoints for the second, so "50%,100" on
        /// a 400-point-wide screen gives (200,100).
        /// </summary>
        private static (double, double) ParseSize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return (-1, -1);

            var parts = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                App.AlertDebug($"'{value}' - is incorrect Size");
                return (-1, -1);
            }

            // Both sizes start at -1, although the two-part check above means the loop overwrites
            // each one.
            double[] sizes = { -1, -1 };

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i].Trim();
                if (!part.Contains("%"))
                    sizes[i] = double.Parse(part, CultureInfo.InvariantCulture);
                else
                {
                    var percent = double.Parse(part.Replace("%", ""), CultureInfo.InvariantCulture);
                    if (i == 0) // Width
                        sizes[i] = percent / 100.0 * WidthInPoints;
                    else // Height
                        sizes[i] = percent / 100.0 * HeightInPoints;
                }
            }

            return (sizes[0], sizes[1]);
        }

        // Size Relative
        public static string GetSizeRelative(BindableObject view) => (string)view.GetValue(SizeRelativeProperty);

        public static void SetSizeRelative(BindableObject view, string SizeRelative) => view.SetValue(SizeRelativeProperty, SizeRelative);

        private static void OnSizeRelativeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not View view)
                return;

            var (width, height) = ParseSizeRelative((string)newValue);
            view.WidthRequest = width;
            view.HeightRequest = height;
        }

        /// <summary>
        /// "width,height" in design units, scaled by ScaleX and ScaleY. A missing second part
        /// leaves height at -1 (unset).
        /// </summary>
        private static (double, double) ParseSizeRelative(string value)
        {
            var parts = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Elements start at 0, so a single part returns a height of 0, and a third part would
            // index past the array.
            double[] sizes = new double[2];

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i].Trim();
                double size = -1;
                try
                {
                    // A part that fails to parse is reported in an alert and then treated as -1.
                    size = double.Parse(part, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    App.Alert($"{part} - {ex.Message}");
                }

                // Non-positive results, including the -1 left by a failed parse, pass through
                // unscaled.
                if (size <= 0)
                    sizes[i] = size; // Fix for -1 issue
                else
                {
                    if (i == 0) // Width
                        sizes[i] = size * ScaleX;
                    else // Height
                        sizes[i] = size * ScaleY;
                }
            }
            return (sizes[0], sizes[1]);
        }

        // IsOval
        public static bool GetIsOval(BindableObject view) => (bool)view.GetValue(IsOvalProperty);

        public static void SetIsOval(BindableObject view, bool isOval) => view.SetValue(IsOvalProperty, isOval);

        /// <summary>
        /// Only BoxView is handled. The radius is half of WidthRequest at the moment the flag is
        /// set, so the width must be set first. Setting the flag to false leaves the existing
        /// radius in place.
        /// </summary>
        private static void OnIsOvalChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not BoxView view)
                return;

            var isOval = (bool?)newValue;
            if (isOval == true)
                view.CornerRadius = view.WidthRequest / 2;
        }
    }
}
