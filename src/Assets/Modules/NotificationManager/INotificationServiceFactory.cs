namespace Assets.modules.NotificationManager
{
	/// <summary>
	/// Creates the notification service of the platform.
	/// </summary>
	public interface INotificationServiceFactory
	{
		INotificationService Create();
	}
}
