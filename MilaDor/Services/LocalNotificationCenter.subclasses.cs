/*
 * One pending notification as the center keeps it in its list and saves to preferences in tuple
 * form.
 */
namespace MilaDor.Services
{
	public partial class LocalNotificationCenter
	{
		public class NotificationItem
		{
			public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
			public string ReturningData { get; internal set; } = "";
			public string Title { get; internal set; } = "";
			public string Description { get; internal set; } = "";
			/// <summary>
			/// Show replaces any entry with the same id, so each id appears once.
			/// </summary>
			public int NotificationId;
		}
	}
}
