/*
 * Code-behind for the welcome screen, which sends the user to email login, email registration, or
 * sign-in with Google or Apple. The Google and Apple handlers set the view model's busy flag,
 * collect identity data from the provider and pass it to DoLoginWithProvider. That method rejects
 * an account that differs from the one stored locally, exchanges the identity for a token through
 * ApiService, saves the profile, records analytics and opens exam selection. Helpers report
 * failure as a returned message, which the handlers turn into exceptions to log or show. On
 * tablets the slogan layout follows orientation.
 */
using MilaDor.Controls;
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views.Startup;
using LearnAzureBackend.Responses;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
	[DesignTimeVisible(true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WelcomePage : ContentPage
	{
		private readonly BoxView[] _items;

		WelcomePageViewModel ViewModel => (WelcomePageViewModel)BindingContext;

		public WelcomePage()
		{
			InitializeComponent();

			BindingContext = new WelcomePageViewModel();

			// Must follow InitializeComponent, because the named XAML elements are only assigned
			// there and would otherwise be null.
			_items = new BoxView[] { _item1, _item2, _item3, _item4, _item5, _item6 };
		}

        [HandleExceptions]
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Last size handled, starting at 0 so the first real allocation always applies the layout;
        /// later calls with an unchanged size skip the work.
        /// </summary>
        double _width;
        double _height;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.Idiom != TargetIdiom.Tablet)
                return;

            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;

                // Landscape when width exceeds height: the slogan margin is 15% at the top,
                // against 45% in portrait; the font size is 22 either way.
                if (width > height)
                {
                    Sizing.SetMargin(_slogan, "0, 15%, 0,0");

                    _labelSlogan1.FontSize = _labelSlogan2.FontSize = 22;
                }
                else
                {
                    Sizing.SetMargin(_slogan, "0,45%,0,0");

                    _labelSlogan1.FontSize = _labelSlogan2.FontSize = 22;
                }
            }
        }

        public void OnScreenTapped(object sender, EventArgs e)
        {
        }

        public void LoginButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<LoginPage>();
        }

        public async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A false result ends the handler without navigating or showing an error.
                if (!await StorageUsers.EnsureOneUserRegistered(true))
                    return;

                AppShell.Goto<Register1Page>();
            }
            catch (Exception ex)
            {
                await App.ErrorAsync("Unable to sign-up - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null on success or a message describing the failure; every caller treats
        /// non-null as an error.
        /// </summary>
        private async Task<string> DoLoginWithProvider(string email, string name, string pictureUrl, string appleUserId, string provider)
        {
            // Read before UpdateProfile overwrites the email, so that a previously empty email
            // counts as a registration and a non-empty one as a login in the analytics below.
            var oldEmailIsEmpty = String.IsNullOrEmpty(StorageUsers.Me.email);
            // A non-null stored email that differs from the incoming one blocks the login:
            // EnsureOneUserRegistered(false) runs, Google sessions are signed out, and a message
            // such as "a@x != b@y" is returned with nothing stored.
            if (StorageUsers.Me.email != null && StorageUsers.Me.email != email)
            {
				await StorageUsers.EnsureOneUserRegistered(false);

				if (provider == "google")
					DependencyService.Get<IGoogleManager>()?.LogoutFromGoogle();

				return $"{StorageUsers.Me.email} != {email}";
            }

            var token = await ApiService.LoginWithProvider(email, name, pictureUrl, appleUserId, provider);
            // A blank token stops the flow before any profile data or analytics are written.
            if (String.IsNullOrWhiteSpace(token))
            {
                return "token is empty";
            }

            StorageUsers.UpdateProfile(email: email, token: token, fullName: name, isLoggedIn: true, provider: provider, pictureUrl: pictureUrl, appleUserId: appleUserId);

            // Analytics
            AC.SetUserId(email);
            AC.TrackContiueWithProvider(email: email, provider: provider);
            if (oldEmailIsEmpty)
                AC.TrackRegister(email, name);
            else
                AC.TrackLogin(email);

            // Awaited before navigating, so the launch call completes while the user is still on
            // this page.
            await ApiService.OnAppLaunch(true);
            AppShell.Goto<ChooseExamPage>();
            return null;
        }


        private async Task<string> OnLoginWithGoogleComplete(GoogleUser user, string errorMsg)
        {
            // A null user with no message is still reported as a failure, which keeps the call
            // below from dereferencing a null user.
            if (user == null && String.IsNullOrEmpty(errorMsg))
            {
                errorMsg = "Unexpeted error on Sign In with Google. Try again later or Sign Up with Email";
            }
            if (!String.IsNullOrEmpty(errorMsg))
            {
                await App.ErrorAsync(errorMsg);
                return errorMsg;
            }
            return await DoLoginWithProvider(user.Email, user.Name, user.Picture, null, "google");
        }

        /// <summary>
        /// Callback handed to the Google manager; a non-null result is rethrown so that it reaches
        /// Logger.Error, since provider errors were already shown to the user in
        /// OnLoginWithGoogleComplete.
        /// </summary>
        private async void SafeOnLoginWithGoogleComplete(GoogleUser user, string errorMsg)
        {
            try
            {
                ViewModel.IsBusy = true;

                var msg = await OnLoginWithGoogleComplete(user, errorMsg);
                if (msg != null)
                {
                    throw new InvalidOperationException($"OnLoginWithGoogleComplete: {msg}");
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "SafeOnLoginWithGoogleComplete");
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        public async void GoogleButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                ViewModel.IsBusy = true;

                IGoogleManager manager = DependencyService.Get<IGoogleManager>();

                // The finally below clears IsBusy when this call returns; the callback sets and
                // clears the flag again on its own when it runs.
                manager.LoginWithGoogle(SafeOnLoginWithGoogleComplete);
            }
            catch (Exception ex)
            {
                await App.ErrorAsync("Unable to sign-up with Google - " + ex.Message);
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        async void AppleButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                ViewModel.IsBusy = true;

                var options = new Xamarin.Essentials.AppleSignInAuthenticator.Options()
                {
                    IncludeEmailScope = true,
                    IncludeFullNameScope = true
                };

                var result = await Xamarin.Essentials.AppleSignInAuthenticator.AuthenticateAsync(options);

                // TryGetValue leaves a variable null when its key is absent, which is why the
                // checks below test for empty values.
                result.Properties.TryGetValue("name", out var name); // full name, ex "John Doe"
                result.Properties.TryGetValue("email", out var email);
                result.Properties.TryGetValue("user_id", out var userId);

                // The user id is required both as the appleUserId sent to the backend and as the
                // lookup key in EnsureUserDataObtained.
                if(String.IsNullOrEmpty(userId))
                    throw new Exception("Unable to obtain Apple User Id");

                if(!EnsureUserDataObtained(ref name, ref email, userId))
                    throw new Exception("Unable to obtain name or email");

                var error = await DoLoginWithProvider(email, name, null, userId, "apple");
                if (error != null)
                {
                    throw new InvalidOperationException(error);
                }
            }
            catch (Exception ex)
            {
                // Any exception whose message contains "100" ends the handler without a dialog;
                // the finally still clears IsBusy.
                if (ex.Message?.Contains("100") ?? false)
                {
                    return;
                }
                await App.ErrorAsync(ex.Message + "\n\nPlease try to Sign Up with email", ex: ex);
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Tries three sources in order: the provider's values, the locally stored profile, then a
        /// backend lookup by Apple user id. It succeeds only when one source supplies both a name
        /// and an email. Each later source overwrites both ref values even when it fails, so a
        /// provider name "A" with no email is replaced by the stored name.
        /// </summary>
        bool EnsureUserDataObtained(ref string name, ref string email, string userId)
        {
			if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(email))
				return true;

            name = StorageUsers.Me.full_name;
            email = StorageUsers.Me.email;

			if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(email))
				return true;

			// Called directly without await, so it returns the profile or null before the method
			// continues.
			ProfilePartResponse p = APIClient.Api.Instance.GetProfileByAppleUserId(userId);

            if (p == null)
                return false;

            name = p.FullName;
            email = p.Email;
			if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(email))
				return true;

            return false;
        }
    }
}
