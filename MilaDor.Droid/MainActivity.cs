/*
 * Android start-up code for a Xamarin.Forms app, plus a static bridge that lets shared code reach
 * platform features through named delegates. Bridge registers lambdas with PlatformDelegates for
 * the device id, locale, culture and local notification scheduling, cancelling and status.
 * MainActivity.OnCreate sets the theme and layouts, registers those delegates, initialises
 * Firebase, the notification plugin, popups, Essentials, Forms and the image renderer, then loads
 * App. Later callbacks route notification taps and push extras, Google sign-in results and
 * permission results to the shared code, and AttachBaseContext pins the font scale.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Firebase;

using Plugin.LocalNotification;

using Rg.Plugins.Popup;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Essentials;
using FFImageLoading.Forms.Platform;
using MilaDor.Services;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Gms.Common;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;

using Android.Views;
using AndroidApp = Android.App.Application;

namespace MilaDor.Droid
{
    public static class Bridge
    {
        private static MainActivity _activity;
        /// <summary>
        /// Caches the Android ID after the first read, so later calls skip the Settings.Secure
        /// lookup.
        /// </summary>
        private static string _deviceId;
        /// <summary>
        /// A null or blank value is not kept as the cache, so the next call queries again; any
        /// exception is swallowed and the placeholder string is returned instead.
        /// </summary>
        public static string GetDeviceId()
        {
            var id = "<no device id>";
            try
            {
                if (!string.IsNullOrWhiteSpace(_deviceId))
                {
                    return _deviceId;
                }

                Android.Content.Context context = Android.App.Application.Context;
                _deviceId = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                id = _deviceId;
            }
            catch { }

            return id;

        }

        /// <summary>
        /// Blocks the calling thread on .Result while fetching the country text from ipinfo.io,
        /// then trims the response.
        /// </summary>
        public static Services.PlatformDelegates.Locale GetLanguageAndCountry()
        {
            string country = "";

            try
            {
                using (var client = new HttpClient())
                {
                    country = client.GetStringAsync("https://ipinfo.io/country").Result;
                }
            }
            catch (Exception x)
            {
                Logger.Debug("Unable to obtain country - ", x, "INFO");
                // The fallback is the current culture's two-letter language name, not a country,
                // so Country and CountryCode may hold a language code such as "en".
                country = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            }

            // Both country fields get the same trimmed value, and Language is the Java default
            // locale's display name, e.g. "English".
            return new Services.PlatformDelegates.Locale
            {
                Country = country?.Trim(),
                CountryCode = country?.Trim(),
                Language = Java.Util.Locale.Default.DisplayLanguage
            };
        }

        public static System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default; // user's preferred locale
            // The BCP 47 tag, such as "en-US" or "sr-Latn-RS", is what CultureInfo expects; Java's
            // ToString form uses underscores and adds script and variant suffixes.
            var netLanguage = androidLocale.ToLanguageTag();
            // The CultureInfo constructor throws CultureNotFoundException for a tag the .NET
            // runtime does not know, and nothing here catches it.
            return new System.Globalization.CultureInfo(netLanguage);
        }

        /// <summary>
        /// Keys made with nameof match the method names, so shared code must use "GetDeviceId",
        /// "GetCurrentCultureInfo" and "GetLanguageAndCountry" exactly; the argument is ignored by
        /// those three.
        /// </summary>
        public static void RegisterDelegates(MainActivity activity)
        {
            _activity = activity;
            PlatformDelegates.RegisterDelegate(nameof(GetDeviceId), (obj) => GetDeviceId());
            PlatformDelegates.RegisterDelegate(nameof(GetCurrentCultureInfo), (obj) => GetCurrentCultureInfo());
            PlatformDelegates.RegisterDelegate(nameof(GetLanguageAndCountry), (obj) => GetLanguageAndCountry());
            // The argument must be a NotificationItem, or the cast throws InvalidCastException.
            PlatformDelegates.RegisterDelegate("ScheduleNotification", (obj) => LocalNotificationReceiver.Schedule((LocalNotificationCenter.NotificationItem)obj));
            // The argument must be a boxed int; a boxed long fails to unbox. Null is returned
            // because each registered delegate yields a value.
            PlatformDelegates.RegisterDelegate("CancelNotification", (obj) => { LocalNotificationReceiver.Cancel((int)obj); return null; });
            // Uses the activity captured by the closure, not the _activity field.
            PlatformDelegates.RegisterDelegate("AreNotificationsEnabled", (obj) => NotificationManager.FromContext(activity).AreNotificationsEnabled());
        }
    }

    /// <summary>
    /// Orientation and ScreenSize changes do not recreate the activity, and SingleTop sends a
    /// relaunch onto the top instance to OnNewIntent rather than a new instance.
    /// </summary>
    [Activity(
        Label = "Learn Azure",
        Icon = "@mipmap/icon",
        Theme = "@style/splashscreen",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.FullUser, LaunchMode = LaunchMode.SingleTop,
        MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        internal static readonly string CHANNEL_ID = "learn_azure_notification_channel";

        public static MainActivity SharedInstance;
        public MainActivity()
            : base()
        {
            // Set in the constructor, so it refers to the most recently constructed activity.
            SharedInstance = this;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate and LoadApplication so the Forms pages use these tab and
            // toolbar layouts.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            Window.RequestFeature(WindowFeatures.ActionBar);

            // Replaces the splashscreen theme from the attribute before base.OnCreate, so the
            // splash theme shows only during launch.
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);
            this.RequestedOrientation = ScreenOrientation.FullUser;

            // Registered before LoadApplication so App can use the delegates during its own
            // start-up.
            Bridge.RegisterDelegates(this);

            // initialize Firebase messaging stuff
            FirebaseApp.InitializeApp(AndroidApp.Context);
            // Sound is the raw resource id written as a string.
            var nrequest = new Plugin.LocalNotification.AndroidOption.NotificationChannelRequest { Sound = Resource.Raw.notification.ToString() };
            LocalNotificationCenter.CreateNotificationChannel(nrequest);

            Popup.Init(this);
            Xamarin.Forms.Forms.SetFlags("CollectionView_Experimental");// Preview

            Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);
            LoadApplication(new App());

            PrepareForNotifications();
            // On a cold start the launching intent may carry a notification tap, which would not
            // arrive through OnNewIntent.
            LocalNotificationCenter.NotifyNotificationTapped(Intent);
        }



        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // A cancelled result returns without calling OnAuthCompleted, so the sign-in
                // manager gets no completion for it.
                if (requestCode == 1)
                {
                    if (resultCode == Result.Canceled)
                    {
                        return;
                    }
                    var result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                    GoogleManagerImplementation.Instance.OnAuthCompleted(result);
                }
                else if (requestCode == GoogleManagerImplementation.RC_SIGN_IN)
                {
                    var task = GoogleSignIn.GetSignedInAccountFromIntent(data);
                    if (task.IsSuccessful)
                    {
                        var account = task.Result as GoogleSignInAccount;
                        // Shows the signed-in account's name and email; if the cast gives null,
                        // the resulting exception is caught and logged below.
                        App.Alert($"{account.DisplayName}\n{account.Email}", "Information", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed sign-in result does not crash
                // the activity.
                Logger.Error("OnActivityResult: " + ex.Message, ex);
            }
        }

        [HandleExceptions]
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Forwarded to Essentials so its pending permission requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        [HandleExceptions]
        protected override void AttachBaseContext(Context newBase)
        {
            // Copies the incoming configuration and forces FontScale to 1.0, so the system font
            // size setting does not scale app text; the override is applied before the base
            // context is attached.
            var configuration = new Configuration(newBase.Resources.Configuration);
            configuration.FontScale = 1.0f;
            ApplyOverrideConfiguration(configuration);
            base.AttachBaseContext(newBase);
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Summary
            //  Receive local notifications
            //  These notifications are when the app is open during an interactive session
            //  Displayed to the user even if the app is in that state
            try
            {
                // Local notification tapped whilst this app is running and in the foreground
                LocalNotificationCenter.NotifyNotificationTapped(intent);

                // Separate try blocks keep a failure in tap handling from skipping the push
                // payload below.
                Logger.Log("Local Push notification tapped");
            }
            catch (Exception nex)
            {
                Logger.Error("LocalNotificationCenter.NotifyNotificationTapped error", nex);
            }

            // receive push notifications - app open or closed
            try
            {
                // Push payload fields are read only when the intent carries extras; a missing key
                // gives null, and failures here are logged.
                if (intent.Extras != null)
                {
                    string message = intent.GetStringExtra("message");
                    string type = intent.GetStringExtra("type");
                    string url = intent.GetStringExtra("url");

                    App.AddAndroidNotificationPayload(message, type, url, true);
                }
            }
            catch (Exception pex)
            {
                Logger.Error("OnNewIntent: push payload error", pex);
            }

            // The base call runs after both handlers, whether or not either one failed.
            base.OnNewIntent(intent);
        }

        private void PrepareForNotifications()
        {
            // Prepare notification system
            try
            {
                // Missing Play Services is only logged; the channel is still created.
                if (!IsPlayServiceAvailable())
                    Logger.Error("PrepareForNotifications: NOTIFICATIONS ERROR: This device does not have Google Play Services and cannot receive push notifications.");

                CreateNotificationChannel();
            }
            catch (Exception ex)
            {
                Logger.Error("PrepareForNotifications: NOTIFICATIONS ERROR: ", ex);
            }
        }

        /// <summary>
        /// Returns true only for ConnectionResult.Success; for other codes it logs the resolvable
        /// error text or that the device is unsupported.
        /// </summary>
        bool IsPlayServiceAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Logger.Log($"NOTS:{GoogleApiAvailability.Instance.GetErrorString(resultCode)}");
                else
                {
                    Logger.Log("NOTS: This device is not supported");
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.

                string name = AppConstants.NotificationChannelName;
                string description = "";
                // The channel id and the visible name are both
                // AppConstants.NotificationChannelName, and the description is empty.
                var channel = new NotificationChannel(name, name, NotificationImportance.Default)
                {
                    Description = description
                };

                // Register the channel with the system; you can't change the importance
                // or other notification behaviors after this
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                // This runs on every OnCreate; creating a channel whose id already exists does not
                // make a second channel.
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
