using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace MilaDor.Services
{
	public partial class LocalNotificationCenter
	{
		public event Action<object>? NotificationActionTapped;

		public event Action<object>? NotificationReceived;

		public static void CreateNotificationChannel(object notificationChannelRequest)
		{
		}

		public static void NotifyNotificationTapped(object intent)
		{

		}

		public static void ResetApplicationIconBadgeNumber(object uiApplication)
		{

		}

		/// <summary>
		/// The platform's answer; false when no platform has registered one.
		/// </summary>
		async internal Task<bool> AreNotificationsEnabled()
		{
			return (bool?)PlatformDelegates.CallDelegate("AreNotificationsEnabled") == true;
		}

		/// <summary>
		/// Drops the ids from the pending list and cancels their delivery on the platform.
		/// </summary>
		internal bool Cancel(int[] ints)
		{
			Pending.RemoveAll(n => ints.Contains(n.NotificationId));
			SavePending();
			foreach (int id in ints)
				PlatformDelegates.CallDelegate("CancelNotification", id);
			return true;
		}

		/// <summary>
		/// A copy of the pending list on every call, so callers may modify it freely.
		/// </summary>
		async internal Task<List<NotificationItem>> GetPendingNotificationList()
		{
			return Pending.ToList();
		}

		async internal Task<bool> RequestNotificationPermission()
		{
			return await AreNotificationsEnabled();
		}

		/// <summary>
		/// Keeps the request as pending, replacing one with the same id, and has the platform
		/// post it at its time (and at each interval when it repeats).
		/// </summary>
		async internal Task<bool> Show(NotificationRequest notification)
		{
			var item = new NotificationItem
			{
				NotificationId = notification.NotificationId,
				Title = notification.Title,
				Description = notification.Description,
				ReturningData = notification.ReturningData,
				Schedule = notification.Schedule
			};
			Pending.RemoveAll(n => n.NotificationId == item.NotificationId);
			Pending.Add(item);
			SavePending();
			return (bool?)PlatformDelegates.CallDelegate("ScheduleNotification", item) == true;
		}

		/// <summary>
		/// The platform calls this when it has posted a notification: a one-shot one is no longer pending.
		/// </summary>
		public void NotifyNotificationShown(int notificationId)
		{
			if (Pending.RemoveAll(n => n.NotificationId == notificationId && n.Schedule.NotifyRepeatInterval == null) > 0)
				SavePending();
		}

		private List<NotificationItem> Pending => _pending ??= LoadPending();

		private static List<NotificationItem> LoadPending() =>
			JsonConvert.DeserializeObject<List<(int id, string title, string description, string data, DateTime? at, TimeSpan? every)>>(Preferences.Get(PendingKey, "[]"))
				.Select(p => new NotificationItem
				{
					NotificationId = p.id,
					Title = p.title,
					Description = p.description,
					ReturningData = p.data,
					Schedule = new NotificationRequestSchedule
					{
						NotifyTime = p.at,
						NotifyRepeatInterval = p.every,
						RepeatType = p.every.HasValue ? ReminderService.NotificationRepeat.TimeInterval : ReminderService.NotificationRepeat.No
					}
				})
				.ToList();

		private void SavePending() =>
			Preferences.Set(PendingKey, JsonConvert.SerializeObject(Pending.Select(n =>
				(n.NotificationId, n.Title, n.Description, n.ReturningData, (DateTime?)n.Schedule.NotifyTime, n.Schedule.NotifyRepeatInterval))));
	}
}
