/*
 * Sends, repeats and cancels notifications by passing each IPushNotification's fields unchanged to
 * the static LocalNotification API. A repeating send also passes TimeOut right after Delay.
 * Cancelling passes only the Id, so the same Id identifies the notification that was sent.
 */
using UnityEngine;

namespace Assets.modules.NotificationManager
{
	public class AndroidNotificationService : INotificationService
	{
		public AndroidNotificationService()
		{
		}

		public void SendNotification (IPushNotification notification)
		{
			// Title and Message are read through their properties, so
			// BaseNotMonoBehaviourPushNotification hands over text already run through
			// Localization.Get.
			LocalNotification.SendNotification (notification.Id, notification.Delay,
				notification.Title, notification.Message,
				notification.Color, notification.Sound,
				notification.Vibrate, notification.Lights, notification.Icon);
		}
		public void SendRepeatingNotification(IPushNotification notification)
		{
			LocalNotification.SendRepeatingNotification (notification.Id, notification.Delay, notification.TimeOut,
				notification.Title, notification.Message,
				notification.Color, notification.Sound,
				notification.Vibrate, notification.Lights, notification.Icon);
		}
		public void CancelNotification(IPushNotification notification)
		{
			LocalNotification.CancelNotification(notification.Id);
		}
	}
}
