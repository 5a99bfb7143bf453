/*
 * Drives a badge with the number of waiting collectable lives. It follows changes to the
 * collectableLife resource model and hides when the quest log window opens. The badge is this
 * GameObject, and whether it shows is its active state. The handlers stay subscribed while it is
 * hidden, so a later increase can show it again.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;

namespace Lobby
{    
    public class CollectableLifesChecker : MonoBehaviour
    {
        private AbstractGEModelManager ModelManager
        {
            get
            {
                var manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
                // Returns null instead of throwing when no manager is registered, and the callers
                // below check for that.
                return manager != null ? (manager).getModelManager() : null;
            }
        }

        private ResourceModel CollectableLifesModel
        {
            get
            {
                if (ModelManager == null) return null;
                return ModelManager.getModelByName(typeof(ResourceModel), "collectableLife") as ResourceModel;
            }
        }

        public UILabel amountLabel;

        // Если уведомление активно - обновлять его текст по событию изменения количества предметов
        // Если неактивно - включать его в событии увеличения количества предметов (переполнения)
        // На события изменения кол-ва диалогов почему то нельзя подписаться, только на ValueChangedEvent
        private void Start()
        {
            var popupManager = Singleton<Assets.Modules.PopupManager.PopupManager>.Instance;
            var model = CollectableLifesModel;
            // Without the model or the popup manager, nothing is subscribed and the badge keeps
            // its scene state.
            if (model == null || popupManager == null) return;
            var userData = model.ResourceUserData;
            userData.ValueChangedEvent += OnCollectableLifesChanged;
            popupManager.setPopupEventHandler += OnSetPopup;

            if (userData.Value > 0)
            {
                ActivateNotification(true);
                UpdateNotificationText(userData.Value);
            }
            else ActivateNotification(false);
        }
        

        // Если преполнение - включить уведомление, 
        // Если уведомление активно и обнуляем количество собираемых киджитов, то деактивировать оповещение
        // Если уведомление активно то обновить текст уведомления
        private void OnCollectableLifesChanged(int prevValue)
        {
            var collectableLifesModel = CollectableLifesModel;
            var collectableLifesAmount = collectableLifesModel.ResourceUserData.Value;
            // Examples: hidden and the value rises from 2 to 3, the badge shows with 3. Hidden and
            // the value falls from 3 to 2, it stays hidden. Shown and the value reaches 0, it
            // hides.
            if (IsNotificationActive)
            {
                if (collectableLifesAmount > 0) UpdateNotificationText(collectableLifesAmount);
                else ActivateNotification(false);
            }
            else if(collectableLifesAmount > prevValue)
            {
                ActivateNotification(true);
                UpdateNotificationText(collectableLifesAmount);
            }
        }

        private bool IsNotificationActive
        {
            get { return gameObject.activeSelf; }
        }

        private void OnSetPopup(Popup popup)
        {
            // Opening the quest log hides the badge; it comes back only on a later increase.
            if (!(popup is Assets.Modules.PopupManager.QuestLogWindowPopup)) return;
            ActivateNotification(false);
        }

        private void ActivateNotification(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        private void UpdateNotificationText(int amount)
        {
            amountLabel.text = amount.ToString();
        }

        private void OnDestroy()
        {
            var model = CollectableLifesModel;
            // Both handlers are removed so the model and the popup manager don't call into a
            // destroyed component.
            if (model != null) model.ResourceUserData.ValueChangedEvent -= OnCollectableLifesChanged;

            var popupManager = Singleton<Assets.Modules.PopupManager.PopupManager>.Instance;
            if (popupManager != null) popupManager.setPopupEventHandler -= OnSetPopup;
        }
    }    
}
