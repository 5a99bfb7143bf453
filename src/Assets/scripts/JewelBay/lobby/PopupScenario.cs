using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.JewelBay.lobby
{
    public class PopupScenario : MonoBehaviour
    {
        public Action<PopupScenario> ScenarioCompletedEvent;
        public Action<PopupScenario> ScenarioCanceledEvent;
        public List<string> _popupNames;
        public float _showDelay;

        private PopupManager popupManager;

        private Queue<string> popupNameQueue;

        private QUAVATRAUserDataManger udManager;

        /// <summary>
        /// A scenario runs only once; a second call throws because the queue already exists.
        /// </summary>
        public void RunScenario()
        {
            if (popupNameQueue != null)
                throw new Exception();

            this.popupNameQueue =
                new Queue<string>(this._popupNames);
            this.ShowNextPopup();
        }

        // Use this for initialization
        void Awake()
        {
            // устанавливаем уже созданный popupManager, т.к. лоби создает контейнер Провайдера, который создает PopupManager
            popupManager = Singleton<PopupManager>.Instance;
            udManager = ((AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager))).getUserDataManager()
                as QUAVATRAUserDataManger;
        }

        void ShowNextPopup()
        {
            if(this.popupNameQueue.Count > 0)
            {
                string popupName = this.popupNameQueue.Dequeue();
                var ude = this.udManager.GetCurrentUseEpisode();
                // The new-episode popup is skipped for the first episode, and in that case the
                // whole scenario ends as completed even if other popups remain in the queue.
                if(popupName == "NewEpizodeOpened/jb_NewEpizodeOpenedPopup" && ude != null && ude.CalcEpisodeNumber() == 1) // первое открытие не показываем
                {
                    if (this.ScenarioCompletedEvent != null)
                    {
                        this.ScenarioCompletedEvent(this);
                    }
                    return;
                }
                popupManager.OpenPopup(popupName,
                                       PopupOpenedCallback: null,
                                       PopupClosedCallback: OnHidePopupEvent,
                                       PopupOpeningAbortCallback: (string canceledPopupName) =>
                                       {
                                           if (this.ScenarioCanceledEvent != null)
                                               this.ScenarioCanceledEvent(this);
                                       });
            }
            else
            {
                if (this.ScenarioCompletedEvent != null)
                {
                    this.ScenarioCompletedEvent(this);
                }
            }
        }

        /// <summary>
        /// The next popup opens only after the previous one closes, with an optional delay between
        /// them.
        /// </summary>
        void OnHidePopupEvent(Popup popup)
        {
            if(_showDelay > 0)
                CoroutineRunner.Instance.DelayedCall(ShowNextPopup, _showDelay);
            else
                ShowNextPopup();
        }
    }
}
