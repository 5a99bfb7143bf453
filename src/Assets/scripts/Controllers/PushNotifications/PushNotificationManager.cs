/*
 * Schedules a serialized list of push notifications through a notification service and runs
 * follow-up actions for notifications that have gone long enough unanswered. GetInstance returns
 * the existing instance or builds one on a persistent GameObject, while Awake also claims the
 * static slot for any instance placed in a scene. Start creates the service from the factory and
 * then registers every notification. RegisterNotification and DisableNotification call that
 * service, so they depend on Start having run first.
 */
using Assets.modules.NotificationManager;
using Assets.modules.utils;
using UnityEngine;

namespace Assets.scripts.Controllers.PushNotifications
{
    public class PushNotificationManager: MonoBehaviour
    {
        private static PushNotificationManager _self;
        /// <summary>
        /// Prefixed to a notification's Id to form the PlayerPrefs key that holds the last time its
        /// expired action completed.
        /// </summary>
        string notificationIdPrefix = "startTimeOfNotification_";

        [SerializeField] 
        private NotificationServiceFactory _notificationServiceFactory;

        private INotificationService _notificationService;

        [SerializeField] 
        private System.Collections.Generic.List<PushNotification> _pushNotifications = new System.Collections.Generic.List<PushNotification>();

        public void DisableNotifications()
        {
            foreach (var pushNotification in _pushNotifications)
            {
                DisableNotification(pushNotification);
            }
        }

        /// <summary>
        /// Re-registers every listed notification and re-checks its expired action;
        /// DisableNotifications cancels the same list.
        /// </summary>
        public void EnableNotifications()
        {
            RegisterNotifications();
        }

        public static PushNotificationManager GetInstance()
        {
            if (_self != null)
            {
                return _self;
            }

            var obj = new GameObject("PushNotificationManager");
            DontDestroyOnLoad(obj);
            _self = obj.AddComponent<PushNotificationManager>();

            return _self;
        }

        /// <summary>
        /// Periodic notifications go to the repeating send call, and all others to a single send.
        /// </summary>
        public void RegisterNotification(IPushNotification pushNotification)
        {
            DebugConsole.Log($"Register notification {pushNotification.Name}");

            if (pushNotification.Periodic)
            {
                _notificationService.SendRepeatingNotification(pushNotification);
            }
            else
            {
                _notificationService.SendNotification(pushNotification);
            }
        }

        public void DisableNotification(IPushNotification pushNotification)
        {
            _notificationService.CancelNotification(pushNotification);
        }

        private void Awake()
        {
            _self = this;
        }

        private void LoadNotificationId(PushNotification pushNotification)
        {
            if (PlayerPrefs.HasKey(pushNotification.Name))
            {
                pushNotification.Id = PlayerPrefs.GetInt(pushNotification.Name);
            }
            else
            {
                PlayerPrefs.SetInt(pushNotification.Name, pushNotification.Id);
            }
        }

        protected void Start()
        {
            Debug.Log("MessageReceived initialized");
            _notificationService = _notificationServiceFactory.Create();
            Debug.Log("MessageReceived _notificationServiceFactory");
            EnableNotifications();
            Debug.Log("MessageReceived EnableNotifications");
        }

        private void RegisterNotifications()
        {
            foreach (var pushNotification in _pushNotifications)
            {
                RegisterNotification(pushNotification);

                RegisterOnExpiredAction(pushNotification);
            }
        }

        /// <summary>
        /// Runs the expired action only when a timestamp is already stored under the key and the
        /// stored time plus Delay is earlier than now. For example, stored 1000, Delay 3600 and now
        /// 5000 gives 4600 &lt; 5000, so it fires. With no stored key nothing runs. The completion
        /// callback stores the current time, which restarts the interval.
        /// </summary>
        private void RegisterOnExpiredAction(IPushNotification notification)
        {
            if (notification.expiredAction != null)
            {
                var key = notificationIdPrefix + notification.Id.ToString();
                if (PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key)+notification.Delay < TimeUtils.GetUnixTimeStamp())
                {
                    notification.expiredAction.DoAction(() =>
                    {
                        PlayerPrefs.SetInt(key, TimeUtils.GetUnixTimeStamp());
                    });
                }
            }
        }
    }
}
