/*
 * Contract for sending, repeating and cancelling push notifications, implemented here by an
 * Android service and by an editor service that logs.
 */
using UnityEngine;

namespace Assets.modules.NotificationManager
{
	public interface INotificationService
	{
		void SendNotification(IPushNotification notification);

		void SendRepeatingNotification(IPushNotification notification);

		void CancelNotification(IPushNotification notification);
	}
}
