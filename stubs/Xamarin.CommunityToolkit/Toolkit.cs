// Stand-in for the parts of Xamarin.CommunityToolkit (not served here) that the app's XAML uses:
// the Expander view and the IconTintColorEffect attached property.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>A header that shows or hides its content when tapped.</summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        View _header;
        View _content;

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Kept but never read. The content shows or hides at once, where the toolkit's Expander
        /// animates over this length.
        /// </summary>
        public uint AnimationLength { get; set; }

        public View Header
        {
            get => _header;
            set
            {
                _header = value;
                Children.Insert(0, value);
                value.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) });
            }
        }

        public View Content
        {
            get => _content;
            set
            {
                _content = value;
                Children.Add(value);
                ShowContent();
            }
        }

        void ShowContent()
        {
            if (_content != null)
                _content.IsVisible = IsExpanded;
        }
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    public static class IconTintColorEffect
    {
        /// <summary>
        /// Only stores the colour. Nothing tints any icon, unlike the toolkit's effect, which
        /// applies the tint to the view's image.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject view, Color value) => view.SetValue(TintColorProperty, value);
    }
}
