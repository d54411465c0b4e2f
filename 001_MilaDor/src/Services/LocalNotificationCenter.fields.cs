namespace MilaDor.Services
{
	public partial class LocalNotificationCenter
	{
		/// <summary>
		/// One shared instance; internal setter lets this assembly replace it.
		/// </summary>
		public static LocalNotificationCenter Current { get; internal set; } = new LocalNotificationCenter();
	}
}
