/*
 * Unity component that hands out notification services; each Create call returns a new Android
 * implementation.
 */
using UnityEngine;
using GameSettingsModule;

namespace Assets.modules.NotificationManager
{
    public class NotificationServiceFactory : MonoBehaviour, INotificationServiceFactory
    {
        public INotificationService Create()
        {
            return new AndroidNotificationService();
        }
    }
}
