/*
 * Sets up the application when it is constructed. It opens the local database, initializes
 * reminders and the theme, loads the XAML, picks a first page from the stored user record and
 * starts the API engine, exiting if the database could not be opened. A static IsAWS flag selects
 * between two product variants, and most configuration properties derive names, URLs and store
 * links from it together with the runtime platform. Static helpers wrap alerts, errors and yes/no
 * prompts shown on the main page, and notification payloads from Android and iOS are passed on to
 * StorageNotifications.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views;
using MilaDor.Views.Startup;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace MilaDor
{
    public partial class App : Application
    {
        /// <summary>
        /// Fixed store links for both variants; the derived properties below choose among these
        /// four rather than building links.
        /// </summary>
        public const string GooglePlayAzure = "https://play.google.com/store/apps/details?id=YOUR_AZURE_ANDROID_APP_ID";
        public const string GooglePlayAWS = "https://play.google.com/store/apps/details?id=YOUR_AWS_ANDROID_APP_ID";
        public const string AppStoreAzure = "https://apps.apple.com/us/app/learn-azure-fundamentals/idYOUR_AZURE_IOS_APP_ID";
        public const string AppStoreAWS = "https://apps.apple.com/us/app/learn-aws/idYOUR_AWS_IOS_APP_ID";

        public static string UserEmail => StorageUsers.Me?.email ?? "";
        /// <summary>
        /// Every variant-dependent property below reads this flag, and it defaults to false. Those
        /// properties are computed on each read, so changing the flag takes effect at once.
        /// </summary>
        public static bool IsAWS { get; set; } = false;
              

        // Configuration Related properties
        public static string AppName => IsAWS ? "Learn AWS" : "Learn Azure";
        public static string TechnologyName => IsAWS ? "AWS" : "Azure";
        public static string PushSegmentName => IsAWS ? "aws" : "azure";
        public static string TocUrl => IsAWS ? "https://learnaws.example/toc.html" : "https://learnazure.example/toc";
        public static string PrivacyUrl => IsAWS ? "https://learnaws.example/privacy.html" : "https://learnazure.example/privacy";
        public static string GooglePlayUrl => IsAWS ? GooglePlayAWS : GooglePlayAzure;
        public static string AppStoreUrl => IsAWS ? AppStoreAWS : AppStoreAzure;
        public static bool IsAndroid => Xamarin.Forms.Device.RuntimePlatform == "Android";
        public static bool IsIOS => Xamarin.Forms.Device.RuntimePlatform == "iOS";
        /// <summary>
        /// Any runtime platform other than Android gets AppStoreUrl, not only iOS.
        /// </summary>
        public static string StoreUrl => IsAndroid ? GooglePlayUrl : AppStoreUrl;
        /// <summary>
        /// Yields the opposite variant's store page for the current platform: with IsAWS true on
        /// Android it returns GooglePlayAzure, and with IsAWS false on iOS it returns AppStoreAWS.
        /// </summary>
        public static string AnotherAppStoreUrl => IsAWS ? (IsAndroid ? GooglePlayAzure : AppStoreAzure) : (IsAndroid ? GooglePlayAWS : AppStoreAWS);
        
        public static bool IsDebug => false;

        // Only the XAML uses the toolkit; this reference keeps its assembly referenced for the
        // XAML compiler.
        static readonly Type _xamlToolkit = typeof(Xamarin.CommunityToolkit.UI.Views.Expander);

        /// <summary>
        /// Set only by InitDB on success; the constructor reads it after navigation to decide
        /// whether to report _dbError and exit.
        /// </summary>
        private static bool _isDbInitialized = false;
        /// <summary>
        /// Holds the message built from the database exception; it stays null when initialization
        /// succeeded.
        /// </summary>
        private static string _dbError;

        public App()
        {
            // Startup runs in this fixed sequence; ApiService.InitApiEngine is reached only when
            // the database opened, because the failure branch exits the process first.
            Logger.Log("Starting Application...");
            InitDB();
            ReminderService.Init();
            Theme.ApplyDefaultTheme();
            this.InitializeComponent();

            GotoToFirstPage();
            if (!_isDbInitialized)
            {
                // The stored database message is logged and shown through Error, and then the
                // process terminates.
                Error(_dbError, "Fatal Error");
                Environment.Exit(0);
            }
            ApiService.InitApiEngine();

            Logger.Log("Application started");
        }

        private static void InitDB()
        {
            try
            {
                // The database file sits in the app's private data directory, so its full path
                // differs per platform and install.
                var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "main.db");
                MainRepository.InitDatabase(path);
                Logger.Log($"Database initialized at {path}");

                _isDbInitialized = true;
            }
            catch (Exception ex)
            {
                // The failure is recorded rather than rethrown, so the constructor can still load
                // the UI and report the problem itself.
                _dbError = $"Error initializing database - {ex.Message}";
                Logger.Error("Error initializing database", ex);
            }
        }

        private static void GotoToFirstPage()
        {
            try
            {
                // No email gives WelcomePage; logged in with a non-empty token gives
                // ChooseExamPage; an email with no login provider gives LoginPage; anything else
                // falls back to WelcomePage.
                if(string.IsNullOrWhiteSpace(StorageUsers.Me?.email))
                {
                    AppShell.Goto<WelcomePage>();
                }
                else if(StorageUsers.Me.is_logged_in && !string.IsNullOrEmpty(StorageUsers.Me.token))
                    AppShell.Goto<ChooseExamPage>();
                else if (StorageUsers.Me?.login_provider == null)
                {
                    AppShell.Goto<LoginPage>();
                }
                else
                {
                    AppShell.Goto<WelcomePage>();
                }
                
            }
            catch (Exception ex)
            {
                // If the chosen page fails to open, WelcomePage is tried again; only if that also
                // fails is the original exception shown to the user and logged.
                try
                {
                    AppShell.Goto<WelcomePage>();
                }
                catch 
                {
                    Error($"Unable to navigate to page - {ex.Message}");
                    Logger.Error(ex, "GotoToFirstPage");
                }

                
            }
        }

        /// <summary>
        /// Returns the store identifier for the current variant and platform; platforms other than
        /// Android and iOS get the variant's site address instead.
        /// </summary>
        internal static string GetAppId()
        {
            if (IsAWS)
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    return "YOUR_AWS_ANDROID_APP_ID";
                else if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    return "YOUR_AWS_IOS_APP_ID";
                else
                    return "https://learnaws.example";
            }
            else
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    return "YOUR_AZURE_IOS_APP_ID";
                else if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    return "YOUR_AZURE_ANDROID_APP_ID";
                else
                    return "https://learnazure.example";
            }
        }

        private static void LogDiagnosticInfo()
        {
            // Diagnostics are best-effort: any exception while reading display or device info is
            // swallowed so that OnStart continues.
            try
            {
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                // Dividing pixel dimensions by density gives device-independent units; a 1080x1920
                // screen at density 3 is logged as a 360x640 viewport.
                var density = mainDisplayInfo.Density;

                Logger.Log($@"Device information:
                    Device Model: {DeviceInfo.Model}  ({DeviceInfo.Idiom} / {DeviceInfo.DeviceType})
                    Device Manufacturer: {DeviceInfo.Manufacturer}
                    Device Name: {DeviceInfo.Name}                    
                    OS: {DeviceInfo.Platform} v{DeviceInfo.Version} 
                    Screen size: {mainDisplayInfo.Width}x{mainDisplayInfo.Height}
                    Viewport: {mainDisplayInfo.Width/density}x{mainDisplayInfo.Height/density}");

            }
            catch (Exception)
            {
                
            }
        }

        protected override void OnStart()
        {
            Logger.Debug("OnStart");

            OfflinePopup.Init();
            LogDiagnosticInfo();

            // A null email is replaced by the text <anonymous> before being passed to AC.Init.
            AC.Init(StorageUsers.Me.email ?? "<anonymous>");
        }

        protected override void OnSleep()
        {

            Logger.Debug("OnSleep");

        }

        protected override void OnResume()
        {

            Logger.Debug("OnResume");

        }

        
        public static void Alert(string text, string title = "Information", string ok = "OK")
        {
            try
            {
                // The dialog is queued onto the main thread and not awaited, so Alert returns
                // before it is shown or dismissed; exceptions from queuing or from DisplayAlert
                // are swallowed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Current.MainPage.DisplayAlert(title, text, ok);
                    }

                    catch
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        public static void AlertDebug(string text, string title = "Information", string ok = "OK")
        {
        }

        public static async Task AlertAsync(string text, string title = "Information", string ok = "OK")
        {
            try
            {
                // Unlike Alert, this awaits both the dispatch and the dialog, so the returned task
                // completes only after the user dismisses it; exceptions are still swallowed.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        await Current.MainPage.DisplayAlert(title, text, ok);
                    }
                    catch
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        public static void Assert(bool condition, string message)
        {
            // Does nothing when condition is true; otherwise it logs the message and shows it with
            // Error's default title.
            if (condition) return;
            Logger.Error(message, null);
            Error(message);
        }

        public static void Error(string text, string title = "Oops!", string ok = "OK",
            Exception ex = null)
        {
            // Logging happens before the alert, and the alert is fire-and-forget, so callers carry
            // on immediately.
            Logger.Error(text, ex);
            Alert(text, title, ok);
        }

        public static async Task ErrorAsync(string text, string title = "Oops!", string ok = "OK",
            Exception ex = null)
        {
            Logger.Error(text, ex);
            // Async counterpart of Error: the task completes only after the dialog is dismissed.
            await AlertAsync(text, title, ok);
        }

        public static void Ask(string message, Action onYesAction = null, Action actionOnNo = null)
        {
            // The ContinueWith callback runs on a pool thread, so each action is dispatched back
            // to the main thread, and a null action is skipped. Ask itself returns at once,
            // without waiting for the answer.
            Current.MainPage.DisplayAlert("Confirm", message, "Yes", "No").ContinueWith(t =>
            {
                if (t.Result)
                    Device.InvokeOnMainThreadAsync(() => onYesAction?.Invoke());
                else
                    Device.InvokeOnMainThreadAsync(() => actionOnNo?.Invoke());
            });
        }

        public static async Task<bool> AskAsync(string message, string title = "Confirm",
            string yes = "Yes", string no = "No")
        {
            bool result = false;

            // result is written inside the continuation, which has finished by the time the await
            // returns, so it is true for yes and false for no.
            await Current.MainPage.DisplayAlert(title, message, yes, no).ContinueWith(t =>
            {
                result = t.Result;
            });

            return result;
        }

        public static void Add_iOS_NotificationPayload(string payload, bool onClick)
        {
            try
            {
                Logger.Log("App.Add_iOS_NotificationPayload CALL - " + onClick);
                // Payload and onClick are handed unchanged to StorageNotifications; failures are
                // logged and not rethrown, so the exception does not reach the platform caller.
                MilaDor.Models.StorageNotifications.Instance.AddNotification_iOS(payload, onClick);
            }
            catch (Exception ex)
            {
                Logger.Error($"Unable to handle notification's payload - {payload}", ex);
            }
        }

        public static bool ProcessLocalPushNotification(string body)
        {
            return false;
        }

        public static void AddAndroidNotificationPayload(string message, string type, string url, bool clicked = false)
        {
            try
            {
                // Each field is logged on its own line before the store records it; clicked is
                // false when the caller omits it.
                Logger.Log($"AddAndroidNotificationPayload: {message}\r\n{type}\r\n{url}");
                MilaDor.Models.StorageNotifications.Instance.AddNotification_Android(message, type, url, clicked);
            }
            catch (Exception ex)
            {
                Logger.Error($"Unable to handle notification's payload - {message}", ex);
            }
        }
    }

}
