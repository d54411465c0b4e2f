using System;
using System.Collections.Generic;
using System.Threading.Tasks;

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
		/// Always reports true without querying the platform, so callers never reach a
		/// disabled-notifications branch.
		/// </summary>
		async internal Task<bool> AreNotificationsEnabled()
		{
			return true;
		}

		/// <summary>
		/// Ignores the ids and returns true for any array, including empty.
		/// </summary>
		internal bool Cancel(int[] ints)
		{
			return true;
		}

		/// <summary>
		/// A new empty list on every call, so callers may modify it freely.
		/// </summary>
		async internal Task<List<NotificationItem>> GetPendingNotificationList()
		{
			List<NotificationItem> notification = new List<NotificationItem>();
			return notification;
		}

		async internal Task<bool> RequestNotificationPermission()
		{
			return true;
		}

		/// <summary>
		/// Returns true without scheduling or displaying anything.
		/// </summary>
		async internal Task<bool> Show(NotificationRequest notification)
		{
			return true;
		}
	}
}
