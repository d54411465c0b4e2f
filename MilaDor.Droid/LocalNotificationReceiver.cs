using System;
using Android.App;
using Android.Content;
using MilaDor.Services;

namespace MilaDor.Droid
{
    /// <summary>
    /// Schedules the app's local notifications with the alarm service and posts each one, when its
    /// alarm fires, on the app's notification channel.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class LocalNotificationReceiver : BroadcastReceiver
    {
        public static bool Schedule(LocalNotificationCenter.NotificationItem item)
        {
            // NotifyTime must be non-null or the cast throws. A DateTime of Unspecified kind is
            // taken as local time by DateTimeOffset.
            long at = new DateTimeOffset((DateTime)item.Schedule.NotifyTime).ToUnixTimeMilliseconds();
            // A null or zero interval means a one-shot alarm; for example one hour gives 3600000
            // ms.
            long every = (long)(item.Schedule.NotifyRepeatInterval?.TotalMilliseconds ?? 0);
            // A repeating reminder anchored at a past time starts at its next occurrence.
            while (every > 0 && at < Java.Lang.JavaSystem.CurrentTimeMillis())
                at += every;

            var intent = new Intent(Application.Context, typeof(LocalNotificationReceiver));
            intent.PutExtra("id", item.NotificationId);
            intent.PutExtra("title", item.Title);
            intent.PutExtra("description", item.Description);
            // The notification id is the request code. Cancel finds this PendingIntent by id and
            // target class alone, since extras are not compared.
            var operation = PendingIntent.GetBroadcast(Application.Context, item.NotificationId, intent, PendingIntentFlags.Mutable);
            if (every > 0)
                Alarms.SetRepeating(AlarmType.RtcWakeup, at, every, operation);
            else
                Alarms.Set(AlarmType.RtcWakeup, at, operation);
            // Always true; failures surface as exceptions.
            return true;
        }

        public static void Cancel(int id) =>
            Alarms.Cancel(PendingIntent.GetBroadcast(Application.Context, id, new Intent(Application.Context, typeof(LocalNotificationReceiver)), PendingIntentFlags.Mutable));

        static AlarmManager Alarms => (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

        public override void OnReceive(Context context, Intent intent)
        {
            // 0 is the fallback id when the extra is missing.
            int id = intent.GetIntExtra("id", 0);
            var notification = new AndroidX.Core.App.NotificationCompat.Builder(context, AppConstants.NotificationChannelName)
                .SetContentTitle(intent.GetStringExtra("title"))
                .SetSmallIcon(Resource.Drawable.ic_push_notification_simple)
                .SetContentText(intent.GetStringExtra("description"))
                .SetAutoCancel(true)
                .SetContentIntent(PendingIntent.GetActivity(context, id, new Intent(context, typeof(MainActivity)), PendingIntentFlags.Mutable))
                .Build();
            NotificationManager.FromContext(context).Notify(id, notification);
            LocalNotificationCenter.Current.NotifyNotificationShown(id);
        }
    }
}
