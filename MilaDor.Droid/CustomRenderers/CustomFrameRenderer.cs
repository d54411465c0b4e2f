/*
 * Android renderer for CustomFrame that applies its per-corner CornerRadius to the frame's
 * background drawable. The radii are set when a new element attaches and again whenever the
 * CornerRadius property changes, and exceptions in both paths are swallowed.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using MilaDor.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomFrame), typeof(MilaDor.Droid.CustomRenderers.CustomFrameRenderer))]

namespace MilaDor.Droid.CustomRenderers
{
    class CustomFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public CustomFrameRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);

            try
            {
                if (e.NewElement != null && Control != null)
                {
                    UpdateCornerRadius();
                }
            } catch (Exception ex)
            {

            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try 
            {
                base.OnElementPropertyChanged(sender, e);

                if (e.PropertyName == "CornerRadius")
                {
                    UpdateCornerRadius();
                }
            } catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Acts only when the native background is a GradientDrawable; otherwise the corners stay
        /// as the base renderer drew them.
        /// </summary>
        void UpdateCornerRadius()
        {
            if (Control.Background is GradientDrawable gradientDrawable)
            {
                var cornerRadius = (Element as CustomFrame)?.CornerRadius;
                if (cornerRadius == null)
                    return;

                // Corner values are in device-independent units and become pixels here; for
                // example, 8 at density 2 gives 16 px.
                var topLeft = Context.ToPixels(cornerRadius.Value.TopLeft);
                var topRight = Context.ToPixels(cornerRadius.Value.TopRight);
                var bottomLeft = Context.ToPixels(cornerRadius.Value.BottomLeft);
                var bottomRight = Context.ToPixels(cornerRadius.Value.BottomRight);

                // SetCornerRadii takes four x/y pairs clockwise from top-left, so each corner's
                // value is repeated for its x and y radius.
                var radii = new float[] { topLeft, topLeft, topRight, topRight, bottomRight, bottomRight, bottomLeft, bottomLeft };
                gradientDrawable.SetCornerRadii(radii);
            }
        }
    }
}
