/*
 * MonoBehaviour whose Start asks the shared CoroutineRunner to call RegisterNotifications after a
 * 10.0 delay.
 */
using UnityEngine;

namespace Assets.modules.NotificationManager
{
	public class NotificationComponent : MonoBehaviour
	{
		public NotificationComponent()
		{ 
		}

		void Start()
		{
			Assets.Modules.utils.CoroutineRunner.Instance.DelayedCall(RegisterNotifications, 10.0f , true);
		}

		private void RegisterNotifications()
		{
		}
	}
}
