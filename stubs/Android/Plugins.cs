// Stand-in for the Android halves of packages the head initialises (not served here):
// Rg.Plugins.Popup's Popup.Init, Xamarin.Essentials' Platform (the current activity),
// FFImageLoading's CachedImageRenderer.Init, Plugin.LocalNotification's AndroidOption
// (only that namespace, so LocalNotificationCenter binds to the app's own class) and the
// Xamarin.CommunityToolkit.Initializer namespace that MainActivity names in a using.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context) { }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public class NotificationChannelRequest
    {
        public string Sound { get; set; }
    }
}

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>MainActivity names this namespace in a using and calls nothing from it.</summary>
    public static class ToolkitInitializer
    {
    }
}
