/*
 * Holds the push-notification hub settings shared by the Android code and builds the tags a device
 * subscribes under. FillNotificationSubscriptionTags appends to the static SubscriptionTags list
 * without clearing it, so a caller that wants a fresh set must clear it first, as the Firebase
 * token registration does.
 */
using System;
using System.Collections.Generic;
using MilaDor.Models;

namespace MilaDor.Droid
{
    class AppConstants
    {
        public static string NotificationHubName { get; set; } = "milador-push";
        public static string ListenConnectionString { get; set; } = "Endpoint=sb://milador-push.servicebus.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=";
        public static List<string> SubscriptionTags { get; set; } = new List<string>();
        /// <summary>
        /// Template payload with $(message), $(type) and $(url) placeholders that the hub fills per
        /// send; OnMessageReceived reads the same three keys.
        /// </summary>
        public static string FCMTemplateBody { get; set; } = "{\"data\":{\"message\":\"$(message)\",\"type\":\"$(type)\",\"url\":\"$(url)\"}}";
        public static string APNTemplateBody { get; set; }
        public static string NotificationChannelName { get; set; } = MainActivity.CHANNEL_ID;

        /// <summary>
        /// Adds tags in this order: a test tag in debug builds, the device id, the normalized user
        /// email when one is set, and then the push segment. Any exception is only logged.
        /// </summary>
        public static string FillNotificationSubscriptionTags(Action<string> Log)
        {
            try
            {
                if(App.IsDebug)
                    SubscriptionTags.Add("test_free");

                var deviceId = Bridge.GetDeviceId();
                SubscriptionTags.Add(Bridge.GetDeviceId());
                Log("Add push-notification template with deviceId - " + deviceId);

                if (!string.IsNullOrEmpty(App.UserEmail))
                {
                    var email = StorageNotifications.NormalizeEmailForPushTag(App.UserEmail);
                    SubscriptionTags.Add(email);
                }

                SubscriptionTags.Add(App.PushSegmentName);

                return "";
            }
            catch (Exception ex)
            {
                Log("UNABLE to check fill tags: " + ex.ToString());
            }

            return "";
        }
    }
}
