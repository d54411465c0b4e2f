using System.Collections.Generic;

namespace MilaDor.Services
{
	public partial class LocalNotificationCenter
	{
		/// <summary>
		/// One shared instance; internal setter lets this assembly replace it.
		/// </summary>
		public static LocalNotificationCenter Current { get; internal set; } = new LocalNotificationCenter();

		/// <summary>
		/// Preferences key of the pending requests, so they outlive the app's process.
		/// </summary>
		const string PendingKey = "pending_local_notifications";

		private List<NotificationItem>? _pending;
	}
}
