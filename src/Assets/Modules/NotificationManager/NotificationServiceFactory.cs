using UnityEngine;
using Prefabs.DataLoaders;
using GameSettingsModule;
using NotificationManager;

namespace Assets.modules.NotificationManager
{
    public class NotificationServiceFactory : MonoBehaviour, INotificationServiceFactory
    {
        /// <summary>
        /// Always returns the Android service, whatever the build platform.
        /// </summary>
        public INotificationService Create()
        {
            return new AndroidNotificationService();
        }
    }
}
