/*
 * Receives Firebase Cloud Messaging events. A new token registers the device with the notification
 * hub under the current tags and the data template. Each incoming data message is shown as a local
 * notification and handed to the shared app code. The payload keys message, type and url match the
 * placeholders in AppConstants.FCMTemplateBody, and they travel as intent extras back to
 * MainActivity when the notification is tapped.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Firebase;
using Firebase.Messaging;
using MilaDor.Models;
using MilaDor.Services;

namespace MilaDor.Droid
{
    // You should specify the intent filters for the services you're using.
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    // If you don't want to override the intent filters from components you're using, you can specify
    // overrides for those filters too. For more information, see https://developer.xamarin.com/guides/android/advanced_topics/manifest_merger/#remove-app-component-elements
    // <intent-filter tools:node="remove"> <action android:name="com.google.firebase.MESSAGING_EVENT" /> </intent-filter>
    // <intent-filter tools:node="remove"> <action android:name="com.google.firebase.INSTANCE_ID_EVENT" /> </intent-filter>
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "Firebase";

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            SendRegistrationToServer(token);
        }

        // Registration runs in a fixed order: clear and refill the tags, register the native
        // token, register the template against the returned PNS handle, then save the token. Any
        // exception is logged and the remaining steps are skipped.
        void SendRegistrationToServer(string token)
        {
            try
            {
                var Hub = new WindowsAzure.Messaging.NotificationHub(AppConstants.NotificationHubName, AppConstants.ListenConnectionString, this);
                // The shared SubscriptionTags list is emptied first, so each registration carries
                // only the current tags.
                AppConstants.SubscriptionTags.Clear();
                AppConstants.FillNotificationSubscriptionTags((s) => Logger.Log(s));
                var registration = Hub.Register(token, AppConstants.SubscriptionTags.ToArray()); //token - device id from onNewToken
                Hub.RegisterTemplate(registration.PNSHandle, "defaultTemplate", AppConstants.FCMTemplateBody, AppConstants.SubscriptionTags.ToArray());

                StorageNotifications.SavePushNotificationsUserSegmentToDB(userSegment: null, token: token);

                Logger.Log("NOTS: HUB REGISTERED");
            }
            catch (Exception ex)
            {
                Logger.Error("NOTIFICATION HUB REGISTER ERROR: " + ex.Message, ex);
            }
        }

        public override void OnMessageReceived(RemoteMessage data)
        {
            if (data == null)
                return;
            
            Logger.Log("From: " + data.From);
            var message = "";
            var type = "";
            var url = "";
            // A missing key leaves its value null, and that null is passed on unchanged.
            data.Data.TryGetValue("message", out message);
            data.Data.TryGetValue("type", out type);
            data.Data.TryGetValue("url", out url);
            Logger.Log("NOTS: Notification message body: " + message);

            SendLocalNotification(message, type, url);
            App.AddAndroidNotificationPayload(message, type, url);
        }

        void SendLocalNotification(string message, string type, string url)
        {
            // ClearTop brings an existing MainActivity forward and closes the activities above it,
            // instead of stacking another one.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("message", message);
            intent.PutExtra("type", type);
            intent.PutExtra("url", url);

            // A random request code keeps each PendingIntent distinct, so a later notification's
            // extras do not replace an earlier one's.
            var random = new Random();
            var randomId = random.Next();
            var pendingIntent = PendingIntent.GetActivity(this, randomId, intent, PendingIntentFlags.Mutable);
            var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, AppConstants.NotificationChannelName)
                .SetContentTitle(type)
                .SetSmallIcon(Resource.Drawable.ic_push_notification_simple)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetShowWhen(false)
                .SetContentIntent(pendingIntent);

            // On Android 8 (API 26) and later, notifications must belong to a channel. The builder
            // already received the channel name, and it is set again here.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                notificationBuilder.SetChannelId(AppConstants.NotificationChannelName);
            }
            var notificationManager = Android.App.NotificationManager.FromContext(this);
            // The fixed id 0 means each new notification replaces the one still shown instead of
            // stacking.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }
}
