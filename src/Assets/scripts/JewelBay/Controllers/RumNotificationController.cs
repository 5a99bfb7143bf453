/*
 * Schedules or cancels a local notification for the moment the life resource becomes full. Start
 * looks up the notification object by its id, then calls UpdateNotificationStatus. That method
 * sends the notification when CheckNotificationStatus is true and cancels it otherwise. The check
 * returns false at any missing manager, model, user data manager or timer. It then computes the
 * seconds until lives reach their maximum and, if that exceeds ten minutes, writes the value into
 * the notification.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controllers
{
    public class RumNotificationController : MonoBehaviour
    {
        private IPushNotification _notification;

        /// <summary>
        /// The same id is used to look up, send and cancel the notification.
        /// </summary>
        [SerializeField]
        private int notificationId = 11;

        public virtual bool CheckNotificationStatus()
        {
            AbstractGEManager manager = ComponentProvider.GetProviderComponent(
                typeof(AbstractGEManager)) as AbstractGEManager;
            if (manager == null)
            {
                return false;
            }

            CommonGEModelManager modelManager = manager.getModelManager() as CommonGEModelManager;
            
            if (modelManager == null || modelManager.ResourceModels == null)
            {
                return false;
            }
            
            ResourceModel resModel = modelManager.ResourceModels[ModelManagerResources.LifeResource];
            if (resModel == null)
            {
                return false;
            }

            QUAVATRAUserDataManger userDataManager = (QUAVATRAUserDataManger)manager.getUserDataManager();
            if (userDataManager == null)
            {
                return false;
            }

            ResourceTimer resourceTimer = userDataManager.GetResourceTimer(resModel);
            if (resourceTimer == null)
            {
                return false;
            }

            // The count drops 1 because TimeToRestore covers the next life. For example, max 5,
            // value 1 and a period of 1800 s with 600 s left give 600 + 3×1800 = 6000 s.
            int notFullCount = resModel.ResourceUserData.MaxValue - resModel.ResourceUserData.Value - 1;
            // When lives are already at or above the maximum, the count is floored at 0, so only
            // TimeToRestore is counted.
            if (notFullCount < 0)
            {
                notFullCount = 0;
            }
            int timeToMaxResourceValue = (int)resourceTimer.TimeToRestore.TotalSeconds + notFullCount * resourceTimer.ResourceUserData.RestorePeriod;

            // The threshold is 600 seconds. A time of exactly 600 or less returns false, which
            // leads to a cancel.
            double minTimeToShowNotification = TimeSpan.FromMinutes(10).TotalSeconds;
            if (timeToMaxResourceValue <= minTimeToShowNotification)
            {
                return false;
            }

            // The check itself writes the delay and timeout, so calling it alone still changes the
            // shared notification object.
            _notification.Delay = timeToMaxResourceValue;
            _notification.TimeOut = timeToMaxResourceValue;


            return true;
        }

        public virtual void UpdateNotificationStatus()
        {
            bool startSending = CheckNotificationStatus();
            if (startSending)
            {
                StaticNotificationController.SendNotification(notificationId);
            }
            else
            {
                StaticNotificationController.CancelNotification(notificationId);
            }
        }

        private void Start()
        {
            // This must be assigned before the first status update, because
            // CheckNotificationStatus writes into it.
            _notification = StaticNotificationController.idToNotification[notificationId];

            UpdateNotificationStatus();
        }
    }
}
