using Xamarin.Forms;

namespace MilaDor.Controls
{
    /// <summary>
    /// A frame with a radius for each corner (drawn by the platform renderer) and an optional
    /// dash-dot border.
    /// </summary>
    public class CustomFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(CustomFrame), new CornerRadius(0));

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool IsDashDots { get; set; }
    }
}
