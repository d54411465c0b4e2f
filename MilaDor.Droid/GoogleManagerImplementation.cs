/*
 * Handles Google sign-in for Android and is registered as the IGoogleManager dependency.
 * LoginWithGoogle builds a new GoogleApiClient with the sign-in API, stores the completion
 * callback, starts the sign-in activity and connects the client. OnAuthCompleted takes the
 * resulting GoogleSignInResult and turns it into a GoogleUser or an error message. A suspended or
 * failed connection reports through the same callback until a result clears it.
 * LoginWithGoogleSignInClient starts the GoogleSignInClient flow with RC_SIGN_IN, and
 * LogoutFromGoogle signs out through the shared client.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using MilaDor.Services;
using Xamarin.Forms;
using GoogleUser = MilaDor.Services.GoogleUser;

[assembly: Xamarin.Forms.Dependency(typeof(MilaDor.Droid.GoogleManagerImplementation))]

namespace MilaDor.Droid
{
    public class GoogleManagerImplementation : Java.Lang.Object, 
        MilaDor.Services.IGoogleManager,
        GoogleApiClient.IConnectionCallbacks,
        GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// Static, so every instance shares one client; each LoginWithGoogle call disconnects and
        /// replaces it.
        /// </summary>
        private static GoogleApiClient _googleApiClient { get; set; }
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created instance.
        /// </summary>
        public static GoogleManagerImplementation Instance { get; private set; }

        /// <summary>
        /// Receives either a user with an empty message, or null with an error text; the sign-in
        /// result clears it.
        /// </summary>
        public Action<GoogleUser, string> _onLoginComplete;
        /// <summary>
        /// Taken from MainActivity.SharedInstance at construction and cast to an Activity to start
        /// sign-in, so an instance needs that activity to exist when it is created.
        /// </summary>
        private Context _context;
        public const int RC_SIGN_IN = 9001;

        private GoogleSignInClient mSignInClient;

        public GoogleManagerImplementation()
        {
            Instance = this;
            _context = MainActivity.SharedInstance;
        }

        public void LoginWithGoogle(Action<GoogleUser, string> onLoginComplete)
        {
            var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                    .RequestEmail()
                    .Build();

            // The previous client, if any, is disconnected before the static field is overwritten.
            _googleApiClient?.Disconnect();

            _googleApiClient = new GoogleApiClient.Builder(_context.ApplicationContext)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                .AddScope(new Android.Gms.Common.Apis.Scope("profile"))
                .Build();

            _onLoginComplete = onLoginComplete;

            // The sign-in intent is started with request code 1, while LoginWithGoogleSignInClient
            // uses RC_SIGN_IN (9001), so results from the two flows can be told apart by code.
            Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(_googleApiClient);
            
                ((Android.App.Activity)_context).StartActivityForResult(signInIntent, 1);

            _googleApiClient.Connect();
        }

        public void LogoutFromGoogle()
        {
            try
            {
                if (_googleApiClient == null)
                {
                    // With no earlier login in this process, a fresh client is built and
                    // connected; BlockingConnect returns once the connection exists (it must run
                    // off the main thread), so the sign-out below can use it.
                    _googleApiClient = new GoogleApiClient.Builder(_context)
                    .AddApi(Auth.GOOGLE_SIGN_IN_API)
                    .Build();

                    _googleApiClient.BlockingConnect();
                }

                // If the connection did not come up, sign-out is skipped without any message.
                if (!_googleApiClient.IsConnected)
                    return;

                Auth.GoogleSignInApi.SignOut(_googleApiClient);
                _googleApiClient.Disconnect();
            } catch (Exception ex)
            {
                Logger.Error("Exception on sign out from Google - " + ex.Message, ex);
            }
        }

        [HandleExceptionsAlert]
        public void OnAuthCompleted(GoogleSignInResult result)
        {
            // Taken once, so a later suspended or failed connection reports nothing for this login.
            var onLoginComplete = _onLoginComplete;
            _onLoginComplete = null;
            if (result.IsSuccess)
            {
                GoogleSignInAccount acct = result.SignInAccount;

                // The photo URI is turned into its string form; a user with no photo gets a null
                // Picture.
                onLoginComplete?.Invoke(new GoogleUser
                {
                    Name = acct.DisplayName,
                    Email = acct.Email,
                    Picture = acct.PhotoUrl != null ? string.Format("{0}", acct.PhotoUrl) : null
                }, string.Empty);
                return;
            }

            // The failure text gets the status description appended after a blank line when the
            // status has one.
            var message = "Unexpeted error on Sign Up with Google. Try again later or Sign Up with Email";
            var status = result?.Status?.ToString();
            if(!string.IsNullOrEmpty(status))
                message += Environment.NewLine + Environment.NewLine + status;

            onLoginComplete?.Invoke(null, message);
        }

        public void OnConnected(Bundle connectionHint)
        {
        }

        /// <summary>
        /// This and OnConnectionFailed report only while a login is pending; after OnAuthCompleted
        /// clears the callback, they do nothing.
        /// </summary>
        public void OnConnectionSuspended(int cause)
        {
            _onLoginComplete?.Invoke(null, "Canceled!");
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            _onLoginComplete?.Invoke(null, result.ErrorMessage);
        }

        /// <summary>
        /// onLoginComplete is not stored here, so results of this flow reach no callback in this
        /// class.
        /// </summary>
        public void LoginWithGoogleSignInClient(Action<GoogleUser, string> onLoginComplete)
        {
            var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail()
                .Build();

            mSignInClient = GoogleSignIn.GetClient(_context, gso);
            Intent signInIntent = mSignInClient.SignInIntent;
            ((Android.App.Activity)_context).StartActivityForResult(signInIntent, RC_SIGN_IN);
        }
    }
}
