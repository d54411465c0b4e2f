// Stand-in for Google Play services (Android.Gms.*), Firebase messaging and the Azure
// notification hub client (WindowsAzure.Messaging), none of them reachable here: Play services
// are available, sign-in returns the account set on Android.Phone (cancelled when none),
// Firebase hands messages and tokens to the app's service when the phone's driver says so, and
// hub registrations are kept on the phone and printed.
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;

        public string ErrorMessage { get; set; }
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports success, where Play services check the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        /// <summary>
        /// Always false, unlike Play services, which treat some error codes as resolvable by the
        /// user.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;
        /// <summary>
        /// Play services give the error's constant name, not this text.
        /// </summary>
        public string GetErrorString(int errorCode) => $"error {errorCode}";
    }
}

namespace Android.Gms.Common.Apis
{
    public class Scope
    {
        public Scope(string name) => Name = name;
        public string Name { get; }
    }

    public class Api
    {
    }

    public class GoogleApiClient
    {
        IConnectionCallbacks _callbacks;

        public bool IsConnected { get; private set; }

        /// <summary>Connects later, on the main loop, as Play services do.</summary>
        public void Connect() => Phone.Post(() =>
        {
            IsConnected = true;
            _callbacks?.OnConnected(null);
        });

        /// <summary>Connects before it returns; Play services refuse this on the main thread.</summary>
        public ConnectionResult BlockingConnect()
        {
            if (System.Threading.Thread.CurrentThread == Phone.MainThread)
                throw new System.InvalidOperationException("blockingConnect must not be called on the UI thread");
            IsConnected = true;
            return new ConnectionResult();
        }

        public void Disconnect() => IsConnected = false;

        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder
        {
            readonly GoogleApiClient _client = new GoogleApiClient();

            public Builder(Context context) { }

            public Builder AddConnectionCallbacks(IConnectionCallbacks callbacks) { _client._callbacks = callbacks; return this; }
            /// <summary>
            /// The listener is dropped, so a connection failure is never reported.
            /// </summary>
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) => this;
            public Builder AddApi(Common.Apis.Api api, GoogleSignInOptions options = null) => this;
            public Builder AddScope(Scope scope) => this;
            public GoogleApiClient Build() => _client;
        }
    }
}

namespace Android.Gms.Tasks
{
    public class Task
    {
        /// <summary>
        /// Success means only that a result is set; a cancelled sign-in gives a null result instead
        /// of an exception.
        /// </summary>
        public bool IsSuccessful => Result != null;
        public object Result { get; internal set; }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static Common.Apis.Api GOOGLE_SIGN_IN_API { get; } = new Common.Apis.Api();
        public static GoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string PhotoUrl { get; set; }
    }

    public class GoogleSignInOptions
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder
        {
            public Builder(GoogleSignInOptions options) { }
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInResult
    {
        public GoogleSignInAccount SignInAccount { get; internal set; }
        public bool IsSuccess => SignInAccount != null;
        public string Status => IsSuccess ? "SUCCESS" : "SIGN_IN_CANCELLED";
    }

    public class GoogleSignInApi
    {
        public Intent GetSignInIntent(GoogleApiClient client) => GoogleSignIn.SignInScreen();
        public void SignOut(GoogleApiClient client) => Phone.Print("google sign-out");
        public GoogleSignInResult GetSignInResultFromIntent(Intent data) =>
            new GoogleSignInResult { SignInAccount = data?.Payload as GoogleSignInAccount };
    }

    public class GoogleSignInClient
    {
        public Intent SignInIntent => GoogleSignIn.SignInScreen();
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInClient GetClient(Context context, GoogleSignInOptions options) => new GoogleSignInClient();

        public static Android.Gms.Tasks.Task GetSignedInAccountFromIntent(Intent data) =>
            new Android.Gms.Tasks.Task { Result = data?.Payload as GoogleSignInAccount };

        /// <summary>The sign-in screen: the person picks the phone's account, or cancels when none is set.</summary>
        internal static Intent SignInScreen() => new Intent
        {
            Answer = () => Phone.GoogleAccount == null ? null : new Intent { Payload = Phone.GoogleAccount },
        };
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        /// <summary>
        /// Always gives an app, where Firebase returns null when no configuration can be loaded.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string NotificationHubPath { get; internal set; }
        public string PNSHandle { get; internal set; }
        public string TemplateName { get; internal set; }
        public string[] Tags { get; internal set; }
    }

    public class TemplateRegistration : Registration
    {
    }

    public class NotificationHub
    {
        readonly string _path;

        /// <summary>
        /// The connection string is ignored, and no registration ever goes over the network or
        /// fails.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context) => _path = notificationHubPath;

        public Registration Register(string pnsHandle, params string[] tags) =>
            Keep(new Registration { NotificationHubPath = _path, PNSHandle = pnsHandle, Tags = tags });

        /// <summary>
        /// The template body is dropped; only its name and tags are kept.
        /// </summary>
        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags) =>
            Keep(new TemplateRegistration { NotificationHubPath = _path, PNSHandle = pnsHandle, TemplateName = templateName, Tags = tags });

        public void Unregister()
        {
            Phone.HubRegistrations.RemoveAll(r => r.NotificationHubPath == _path);
            Phone.Print($"hub {_path ?? "(null)"}: unregistered");
        }

        T Keep<T>(T registration) where T : Registration
        {
            Phone.HubRegistrations.Add(registration);
            Phone.Print($"hub {_path ?? "(null)"}: registered {registration.TemplateName ?? "native"} tags {string.Join(",", registration.Tags ?? new string[0])}");
            return registration;
        }
    }
}
