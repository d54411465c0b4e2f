/*
 * Code-behind for the user profile screen: it shows the account name, email and plan, and sends
 * each tap to navigation, store review, sharing, notification permission, account deletion, logout
 * or name editing. Every instance binds to one static ProfileViewModel. InitPage fills that shared
 * model from the stored user and premium state, so any page created later sees the same values.
 * OnAppearing re-runs notification setup each time the page is shown. Most async void handlers
 * catch their own exceptions, either logging them or showing an error alert.
 */
namespace MilaDor.Views
{
    using System;
    using System.Threading.Tasks;

    using MilaDor.Services;
    using MilaDor.Models;


    using Plugin.StoreReview;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using APIClient;
    using MilaDor.Views.Startup;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Static so every ProfilePage instance and the static EditNameButton_Clicked handler read
        /// and write one shared view model, created once when the type is initialised.
        /// </summary>
        public static ProfileViewModel ViewModel { get; set; } = new ProfileViewModel();
        #region Constructor
        public ProfilePage()
        {
            this.InitializeComponent();
            // Binding to the shared model means values set by InitPage before construction are
            // already visible.
            this.BindingContext = ViewModel;
            // Only affects iOS, where it keeps page content inside the device's safe-area insets.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
        #endregion
        #region Protected Methods
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Runs on every appearance, so permission changes made elsewhere are picked up. A
                // failure here is only logged and the page still shows.
                await ViewModel.SetupNotifications();
                ViewModel.EnsureRemindersSetup();
            }
            catch (Exception ex)
            {
                MilaDor.Services.Logger.Error("ProfilePage.OnAppearing", ex);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Uses "N/A" when no user is stored or a field is null. Plan follows IsFreePlan: if
        /// HasPremiumAccess returns false, IsFreePlan becomes true and Plan becomes "Free".
        /// </summary>
        internal static void InitPage()
        {
            ViewModel.HeaderColor = Theme.MainColor;
            ViewModel.Name = Models.StorageUsers.Me?.full_name ?? "N/A";
            ViewModel.Email = Models.StorageUsers.Me?.email ?? "N/A";
            ViewModel.IsFreePlan = !PremiumAccess.HasPremiumAccess();
            ViewModel.Plan = ViewModel.IsFreePlan ? "Free" : "Premium";
        }
        #endregion
        #region Events

        async void BecomePremium_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any failure while showing the purchase popup is silently ignored.
                await BuyExamPopup.Show(PremiumFeature.Profile, true, false);
            }
            catch { }

        }

        async void LogsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The logs screen cannot be reached on iOS. Taps coming from the _logs control
                // skip the prompt, while any other sender must pass the prompt check first.
                if (App.IsIOS) return;
                if (sender != _logs)
                {
                    var password = await Application.Current.MainPage.DisplayPromptAsync("Logs", "Password:", initialValue: "");
                    if(password != "123") return;
                }

                // LogsPage is prepared through its static InitPage before navigation, the same way
                // this page is prepared.
                LogsPage.InitPage();
                AppShell.Goto<LogsPage>();
            }
            catch(Exception) { }
        }

        async void AppStoreReview_Tapped(object sender, EventArgs e)
        {
            try
            {
                // iOS opens the store review page directly. Other platforms ask first and send a
                // "no" answer to the feedback page.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    CrossStoreReview.Current.OpenStoreReviewPage(App.GetAppId());
                }
                else
                {
                    var yes = await App.AskAsync($"Do you like {App.AppName} app?{Environment.NewLine}⭐⭐⭐⭐⭐", "Confirm");

                    if (yes)
                    {
                        CrossStoreReview.Current.OpenStoreReviewPage(App.GetAppId());
                    }
                    else
                    {
                        AppShell.Goto<FeedbackPage>();
                        // The alert is awaited after navigation, so it appears over the feedback
                        // page.
                        await App.AlertAsync("Please let us know of how we can improve the app", "Information");
                    }
                }
            }
            catch (Exception ex)
            {
                await App.ErrorAsync("Unable to open app store page", "Oops!", ex: ex);
            }
        }

        async void GetLearnApp_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any launcher failure is reported to the user instead of being dropped.
                await Launcher.OpenAsync(App.AnotherAppStoreUrl);
            }
            catch (Exception ex)
            {
                await App.ErrorAsync("Unable to open app store page", "Oops!", ex: ex);
            }

        }

        async void RecommendThisApp_Tapped(object sender, EventArgs e)
        {
            await SharedRoutines.ShareAppstoreUrl();
        }

        [HandleExceptionsAlert]
        void ContactUs_Tapped(object sender, EventArgs e) => AppShell.Goto<FeedbackPage>();

        [HandleExceptionsAlert]
        void TermsAndConditions_Tapped(object sender, EventArgs e) => MilaDor.Views.WebPage.Show(App.TocUrl, "Terms & Conditions", false);

        async void DeleteAccount_Tapped(object sender, EventArgs e)
        {
            try
            {
                var message = "YOU ARE GOING TO DELETE YOUR ACCOUNT DATA FROM OUR SERVERS." + Environment.NewLine +
                    "BY DELETING ACCOUNT, ALL OF YOUR DATA WILL BE REMOVED FROM OUR SERVERS." + Environment.NewLine +
                    "YOU WILL NOT ABLE TO LOGIN, USE PREMIUM FEATURES AND RESTORE YOUR PROGRESS AFTER THAT." + Environment.NewLine + Environment.NewLine +
                    "TO CONFIRM ACCOUNT DELETION, PLEASE TYPE YOUR EMAIL BELOW";

                // The user confirms deletion by typing their email into a prompt.
                var email = await Application.Current.MainPage.DisplayPromptAsync("Delete Account", message, placeholder: "Your Email");

                // Cancel or blank input leaves early. The finally block still calls HideAsync,
                // even though the loading popup was never shown.
                if (string.IsNullOrWhiteSpace(email))
                    return;

                // The comparison is exact and case-sensitive. A mismatch is thrown so the catch
                // block shows "Incorrect email".
                if (email != Models.StorageUsers.Me.email)
                    throw new Exception("Incorrect email");

                await LoadingContentPopup.Show("Deleting account...");

                // Only a true result wipes local user data and goes to WelcomePage. A false result
                // leaves the user on this page once the popup is hidden.
                if (ApiService.DeleteAccount(email))
                {
                    AC.TrackDeleteAccount(email);

                    StorageUsers.DeleteUserData();
                    AppShell.Goto<WelcomePage>();
                }
            }
            catch (Exception ex)
            {
                App.Error(ex.Message, "Oops!");
            }
            finally
            {
                await LoadingContentPopup.HideAsync();
            }
        }

        [HandleExceptions]
        void LogoutFromProviders()
        {
            // Google sign-out only runs on Android, and the null-conditional call skips it when no
            // IGoogleManager is registered.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IGoogleManager>()?.LogoutFromGoogle();
            }
        }

        async void Logout_Clicked(object sender, EventArgs e)
        {
            try
            {
                // IsBusy is reset in the finally block, so the busy state clears even if a later
                // step throws.
                ViewModel.IsBusy = true;
                Theme.UpdateStatusBarDefault();

                // Provider logout runs on a background thread so the UI stays responsive while it
                // completes.
                await Task.Run(() =>
                {
                    LogoutFromProviders();
                });


                // Cached premium flags are cleared so the next user does not inherit the previous
                // premium state.
                PremiumAccess.ResetCacheFlags();
                // Passing nulls clears the stored email, name, password and provider.
                StorageUsers.UpdateProfile(
                            email: null,
                            fullName: null,
                            password: null,
                            provider: null
                            );

                // The destination depends on login_provider as read after the update: non-null
                // goes to WelcomePage, null goes to LoginPage.
                if (StorageUsers.Me.login_provider != null)
                {
                    AppShell.Goto<WelcomePage>();
                }
                else
                    AppShell.Goto<LoginPage>();
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        public async void NotificationSettings_Tapped(object sender, EventArgs e)
        {
            try
            {
                // On iOS the popup opens only when AllowNotifications(true) returns true. On
                // Android nothing happens when notifications are already enabled; otherwise
                // permission is requested and a refusal returns early.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (PlatformDelegates.AllowNotifications(true))
                    {
                        ViewModel.IsNotificationsEnabled = true;
                        ReminderSetupPopup.Show();
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    var areEnabled = await LocalNotificationCenter.Current.AreNotificationsEnabled();
                    if (!areEnabled)
                    {
                        var status = await LocalNotificationCenter.Current.RequestNotificationPermission();
                        if (!status)
                        {
                            return;
                        }

                        ViewModel.IsNotificationsEnabled = true;
                        ReminderSetupPopup.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                MilaDor.Services.Logger.Error("NotificationSettings_Tapped error", ex);
            }

        }

        [HandleExceptionsAlert]
        public void TimeToRemind_Tapped(object sender, EventArgs e) => ReminderSetupPopup.Show();
        #endregion

        private async void JoinCommunity_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Failures to open the link are ignored.
                await Launcher.OpenAsync("https://chat.example/community");
            }
            catch { }
        }

        /// <summary>
        /// Static so it can update the shared ViewModel without a page instance.
        /// </summary>
        public static async void EditNameButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var placeholder = "Your Full Name";
                var result = await Application.Current.MainPage.DisplayPromptAsync("Update profile", placeholder, initialValue: ViewModel.Name, placeholder: placeholder);


                if (string.IsNullOrWhiteSpace(result))
                    return;

                // Length counts raw characters and the input is not trimmed, so "Al" (2) is
                // rejected and " Al" (3) is accepted. The accepted range is 3 to 30.
                if (result.Length < 3)
                {
                    App.Error("Name too short", "Oops!");
                    return;
                }

                if (result.Length > 30)
                {
                    App.Error("Name too long", "Oops!");
                    return;
                }


                StorageUsers.SaveUserName(result);
                // Name is read back from storage, so the view shows what was actually saved.
                ViewModel.Name = StorageUsers.Me.full_name;
                CertificatePage.ViewModel.DeleteCertificateFile();

#pragma warning disable CS4014 
                // Fire-and-forget: the task is not awaited and the warning about that is
                // suppressed, so errors from this call never reach the catch below.
                Api.Instance.UpdateProfile(StorageUsers.Me.email, StorageUsers.Me.full_name, null, null);
#pragma warning restore CS4014
            }
            catch (Exception ex)
            {
                App.Error(ex.Message, "Oops!");
            }
        }

        private void DebugMenu_Tapped(object sender, EventArgs e)
        {
            AppShell.Goto<LogsPage>();
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            // Returns to the exams route and keeps the current tab state.
            AppShell.GotoMain("//main/exams", resetTab: false);
        }

        void IBackButtonHandler.Back()
        {
            // The back button is routed through the same handler; null arguments are fine because
            // it ignores them.
            this.BackButton_Clicked(null, null);
        }
    }
}
