/*
 * Re-registers the device with the notification hub under a new token and tag set. The blocking
 * Unregister and Register calls run on a worker thread through Task.Run. Failures there and in
 * constructing the hub are only logged, because the async void method gives callers nothing to
 * await.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Services;
using WindowsAzure.Messaging;

[assembly: Xamarin.Forms.Dependency(typeof(MilaDor.Droid.Dependencies.NotificationHelperImplementation))]

namespace MilaDor.Droid.Dependencies
{
    public class NotificationHelperImplementation : INotificationHelper
    {
        public async void UpdateToken(string token, string[] subscriptionTags)
        {
            NotificationHub hub;
            try
            {
                hub = new NotificationHub(AppConstants.NotificationHubName, AppConstants.ListenConnectionString, Xamarin.Essentials.Platform.CurrentActivity);
                await Task.Run(() =>
                {
                    try
                    {
                        // Unregister runs before Register, so the device's previous registration
                        // is removed before the one with the new tags is made.
                        hub.Unregister();
                        var r = hub.Register(token, subscriptionTags); //token - device id from onNewToken
                        Logger.Log($"UPDATE TOKEN in hub ({r?.NotificationHubPath ?? "<null>"}): new subscription TAGS registered: " + string.Join(",", subscriptionTags));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("PushNotifications UPDATETOKEN ERROR: Unable to Unregister/Register in NotificationHub - " + ex.Message, ex);
                    }
                });                        
            }
            catch (Exception ex)
            {
                Logger.Error("Android Push Notifications: Unable to update token", ex);
            }
        }
    }
}
