/*
 * Lazily creates one persistent GameObject carrying this component and returns it as the shared
 * notification service. Sending a notification, one-shot or repeating, starts a coroutine that
 * waits Delay seconds and then writes the title and message to DebugConsole. Cancelling does
 * nothing.
 */
using UnityEngine;
using System.Collections;

namespace Assets.modules.NotificationManager
{
	public class EditorNotificationService : MonoBehaviour, INotificationService
	{
		private static INotificationService _self;

		public EditorNotificationService()
		{ }

		/// <summary>
		/// _self is set on the first call and returned on every later call; DontDestroyOnLoad keeps
		/// the object, and with it any running coroutines, alive across scene loads.
		/// </summary>
		public static INotificationService GetInstance()
		{
			if (null != _self)
			{
				return _self;
			}

			GameObject NSC = new GameObject("NotificationService");
			GameObject.DontDestroyOnLoad(NSC);
			return (_self = NSC.AddComponent<EditorNotificationService>());
		}

		public void SendNotification(IPushNotification notification)
		{
			StartCoroutine(LogNotification(notification.Title, notification.Message, notification.Delay));
		}

		public void SendRepeatingNotification(IPushNotification notification)
		{
			StartCoroutine(LogNotification(notification.Title, notification.Message, notification.Delay));
		}

		public void CancelNotification(IPushNotification notification)
		{ }

		/// <summary>
		/// The long Delay is converted to float; WaitForSeconds uses scaled game time, so a Delay
		/// of 5 logs after 5 seconds at normal time scale.
		/// </summary>
		private IEnumerator LogNotification(string title, string message, float delay)
		{
			yield return new WaitForSeconds(delay);
			DebugConsole.Log("Notification " + title + " fired. Message :" + message);
		}
	}
}
