/*
 * Defines an attached bindable string property named Tag, with the default "", that any
 * Xamarin.Forms element can carry and read back through the GetTag and SetTag accessors.
 */
using Xamarin.Forms;

namespace MilaDor.Services
{
    public class ControlExtensions
    {
        public static readonly BindableProperty TagProperty = BindableProperty.Create("Tag", typeof(string), typeof(ControlExtensions), "", BindingMode.OneWay);
        public static string GetTag(BindableObject bindable) => (string)bindable.GetValue(TagProperty);
        public static void SetTag(BindableObject bindable, string value) => bindable.SetValue(TagProperty, value);
    }
}
