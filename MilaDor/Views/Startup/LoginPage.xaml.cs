/*
 * Runs the login screen. It checks the email and password typed into two entry fields, exchanges
 * them for a token through the API service, saves the profile and opens exam selection. Static
 * fields keep the view model and the last typed credentials across page instances. When the page
 * appears, AutofillLogin refills the fields from the stored user, or falls back to what was typed
 * before the page last disappeared. The page also offers a password-reset prompt, navigation back
 * to the welcome page, and links to the terms and privacy pages.
 */
using MilaDor.APIClient;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views.Startup {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IBackButtonHandler {
        /// <summary>
        /// Each constructor sets this, so it refers to the most recently created page.
        /// </summary>
        public static LoginPage Instance;
        /// <summary>
        /// Set in OnDisappearing; AutofillLogin uses these only when storage has no email or
        /// password.
        /// </summary>
        private static string _lastEmail, _lastPassword;
        /// <summary>
        /// Static and replaced on each construction, so the handlers use the view model of the
        /// latest page.
        /// </summary>
        private static LoginViewModel _viewModel;

        public LoginPage() {
            InitializeComponent();
            Instance = this;

            BindingContext = _viewModel = new LoginViewModel();
        }

        public class LoginViewModel : ViewModelBase {
            /// <summary>
            /// Gives "Learn Azure" when App.IsAWS is true, otherwise "Learn AWS".
            /// </summary>
            public string OtherAppName => App.IsAWS ? "Learn Azure" : "Learn AWS";
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Cleared so a busy state left from an earlier visit doesn't carry into this one.
            _viewModel.IsBusy = false;
            AutofillLogin();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            _lastEmail = _email.Text;
            _lastPassword = _password.Text;
        }

        /// <summary>
        /// Checks stop at the first failure, so only one alert shows; " " gives "Email is
        /// required", "user" gives the format error.
        /// </summary>
        static bool ValidateInput(string email, string password) {
            if (string.IsNullOrWhiteSpace(email)) {
                App.Error("Email is required", "Oops!", "OK");
                return false;
            }

            if (!email.Contains("@")) {
                App.Error("Email has incorrect format", "Oops!", "OK");
                return false;
            }

            if (string.IsNullOrWhiteSpace(password)) {
                App.Error("Password is required", "Oops!", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when input fails validation or the server returns no token. Exceptions
        /// are caught, logged and shown as an alert, so callers only ever see true or false.
        /// </summary>
        public static async Task<bool> LoginUser(string email, string password, Page page, bool checkSubscription = true) {
            try {
                email = email.Trim().ToLower();
                if (!ValidateInput(email, password)) {
                    return false;
                }

                var currentEmail = StorageUsers.Me.email;
                // Runs only when a different email is stored; if that step fails, the server is
                // never asked.
                if (!string.IsNullOrWhiteSpace(currentEmail) && currentEmail != email) {
                    // User changed email on login page
                    var changedEmail = await StorageUsers.EnsureOneUserRegistered(false);
                    if (!changedEmail) {
                        return false;
                    }
                }

                var token = await ApiService.Login(email, password);
                // A blank token ends the login here without an alert of its own.
                if (string.IsNullOrWhiteSpace(token)) {
                    return false;
                }

                // The profile is marked logged in before OnAppLaunch and navigation run.
                StorageUsers.UpdateProfile(email: email, password: password, token: token, isLoggedIn: true);
                AC.SetUserId(email);
                AC.TrackLogin(email);
                await ApiService.OnAppLaunch(true);

                AppShell.Goto<ChooseExamPage>();
                return true;
            } catch (Exception ex) {
                Logger.Error(ex, nameof(LoginUser));
                App.Error("Unable to login - " + ex.Message, "Oops!", "OK");
                return false;
            }
        }

        public async void LoginButton_Clicked(object sender, EventArgs e) {
            try {
                _viewModel.IsBusy = true;

                // The result is ignored because LoginUser shows its own alerts.
                await LoginUser(_email.Text.Trim(), _password.Text, this);

            } finally {
                _viewModel.IsBusy = false;
            }
        }

        async void OnForgotPasswordTap(object sender, EventArgs e) {
            try {
                _viewModel.IsBusy = true;
                // The prompt is prefilled with the email field text and accepts at most 80
                // characters.
                var email = await DisplayPromptAsync("Restore password", "Enter your email", "Send Password", "Cancel", "mail@example.com", 80, Keyboard.Email, _email.Text ?? "");
                // Cancel, blank input or text without "@" ends quietly, and the finally block
                // still clears IsBusy.
                if (string.IsNullOrWhiteSpace(email)) {
                    return;
                }

                if (!email.Contains("@")) {
                    return;
                }

                email = email.NormalizeEmail();
                // This call is synchronous, and its result picks between the success alert and the
                // failure tracking call.
                var sent = ApiService.SendPassword(email);
                if (sent) {
                    await App.AlertAsync("Password successfully sent to your email.\r\nPlease check inbox and spam folders of " + email, "Information", "OK");
                    AC.TrackForgotPassword(email, true);
                } else {
                    AC.TrackForgotPassword(email, false);
                }
            } catch (Exception ex) {
                // Errors are only logged; the user sees no alert.
                Logger.Error(ex, nameof(OnForgotPasswordTap));
            } finally {
                _viewModel.IsBusy = false;
            }
        }

        void BackButton_Clicked(object sender, EventArgs e) {
            AppShell.Goto<WelcomePage>();
        }

        [HandleExceptionsAlert]
        void TermsAndConditions_Tapped(object sender, EventArgs e) {
            WebPage.Show(App.TocUrl, "Terms & Conditions");
        }

        [HandleExceptionsAlert]
        void PrivacyPolicy_Tapped(object sender, EventArgs e) {
            WebPage.Show(App.PrivacyUrl, "Privacy Policy");
        }

        [HandleExceptions]
        void IBackButtonHandler.Back() {
            // Passes null sender and args, so hardware back behaves like the on-screen back
            // button.
            BackButton_Clicked(null, null);
        }

        [HandleExceptions]
        public void AutofillLogin() {
            // Returns quietly if the entry fields don't exist yet.
            if (_email is null || _password is null) {
                return;
            }

            var email = StorageUsers.CurrentEmail;
            var password = StorageUsers.CurrentPassword;

            if (string.IsNullOrWhiteSpace(email)) {
                email = _lastEmail ?? "";
            }

            if (string.IsNullOrWhiteSpace(password)) {
                password = _lastPassword ?? "";
            }

            _email.Text = email;
            _password.Text = password;
        }
    }
}
