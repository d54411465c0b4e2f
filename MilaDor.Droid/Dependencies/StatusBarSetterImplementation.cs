/*
 * Sets the Android status bar to a slightly darker shade of the given color, only on API 21 and
 * later.
 */
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(MilaDor.Droid.Dependencies.StatusBarSetterImplementation))]

namespace MilaDor.Droid.Dependencies
{
    public class StatusBarSetterImplementation : MilaDor.Services.IStatusBarSetter
    {
        [HandleExceptions]
        public void SetStatusBarColor(Color color)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                // AddLuminosity(-0.1) lowers the color's luminosity by 0.1; for example, 0.5
                // becomes 0.4.
                var trueColor = color.AddLuminosity(-0.1).ToAndroid();
                Xamarin.Essentials.Platform.CurrentActivity.Window.SetStatusBarColor(trueColor);
            }
        }
    }
}
