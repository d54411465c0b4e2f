/*
 * Measures how tall a text would be when wrapped to a given width by laying it out in an
 * off-screen TextView. The typeface for a named font is cached between calls.
 */
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Content;
using Xamarin.Forms;
using MethodBoundaryAspect.Fody.Attributes;

[assembly: Xamarin.Forms.Dependency(typeof(MilaDor.Droid.Dependencies.TextMeterImplementation))]

namespace MilaDor.Droid.Dependencies
{
    public class TextMeterImplementation : ITextMeter
    {
        private Typeface textTypeface;
        private string textTypefaceName;

        /// <summary>
        /// Width is an upper bound (AtMost) and height is unconstrained, so the measured height is
        /// that of the text wrapped at that width. Both fontSize and width are taken as pixels, and
        /// width is truncated to an int.
        /// </summary>
        public double MeasureTextSize(string text, double width, double fontSize, string fontName = null)
        {
            // A new TextView is built on each call from the application context.
            var textView = new TextView(global::Android.App.Application.Context);
            textView.Typeface = GetTypeface(fontName);
            textView.SetText(text, TextView.BufferType.Normal);
            textView.SetTextSize(global::Android.Util.ComplexUnitType.Px, (float)fontSize);

            var widthMeasureSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec((int)(width), MeasureSpecMode.AtMost);
            var heightMeasureSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            textView.Measure(widthMeasureSpec, heightMeasureSpec);

            return textView.MeasuredHeight;
        }

        Typeface GetTypeface(string fontName)
        {
            if (fontName == null)
                return Typeface.Default;

            // The typeface of the last non-null fontName is cached; a different name creates its
            // own.
            if (textTypeface == null || textTypefaceName != fontName)
            {
                textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
                textTypefaceName = fontName;
            }

            return textTypeface;
        }
    }
}
