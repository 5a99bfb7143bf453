using UnityEngine;

/// <summary>
/// A local push notification: what it shows, when (Delay, and TimeOut as the repeat interval of a
/// periodic one, in seconds) and how it alerts. Message and Title give the localized text.
/// </summary>
public interface IPushNotification
{
	int Id { get; set; }
	string Message { get; set; }
	string Title { get; set; }
	long Delay { get; set; }
	bool Periodic { get; set; }
	long TimeOut { get; set; }
	string Name { get; set; }
	Color32 Color { get; set; }
	bool Sound { get; set; }
	bool Vibrate { get; set; }
	bool Lights { get; set; }
	string Icon { get; set; }

	/// <summary>
	/// What to do when the notification has fired and the player comes back; may be null.
	/// </summary>
	NotificationExpiredAction expiredAction { get; set; }
}
