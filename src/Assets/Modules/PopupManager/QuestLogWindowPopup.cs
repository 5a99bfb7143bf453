/*
 * Shows the quest log window as a popup and holds dialogue event processing while it is up. Awake
 * links the window back to this popup. Start shows the popup, finds the scene's
 * DialogueEventManagerListener, takes one processing lock on it and opens the window a frame
 * later. OnDestroy closes the window and releases that lock, so each popup instance adds and
 * removes exactly one lock.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;

namespace Assets.Modules.PopupManager
{
    public class QuestLogWindowPopup : BaseNGUIPopup
    {
        [SerializeField]
        NGUIQuestLogWindowExtended window;
        [SerializeField]
        private GameObject tutorialFirstDay=null;
        private DialogueEventManagerListener listener;

        private AbstractGEUserDataManager UDManager
        {
            get
            {
                AbstractGEManager GEManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
                return GEManager.getUserDataManager();
            }
        }
        protected override void Awake()
        {
            base.Awake();
            window.popup = this;
        }
        protected override void Start()
        {
            base.Start();

            listener = (DialogueEventManagerListener)SceneComponentProvider.GetComponent(typeof(DialogueEventManagerListener));
            // Opening waits one frame and is skipped when no user data manager exists, so the
            // window can stay unopened while the lock is still held.
            StartCoroutine(OpenCoroutine());
            if(listener!=null)
            {
                listener.lockProcessing = true;
            }
        }
        IEnumerator OpenCoroutine()
        {
            yield return null;
            // data manager 
            AbstractGEUserDataManager manager = UDManager;
            if (manager == null) { yield break; }

            window.Open();
        }
        protected override void OnDestroy()
        {
            window.Close();
            if (listener != null)
            {
                listener.lockProcessing = false;
            }
            base.OnDestroy();
        }
        public override void onCloseButton()
        {
            // Close requests are ignored while the window reports it is busy, so the popup cannot
            // be closed mid-action.
            if (window.isDoingSomething) { return; }
            base.onCloseButton();
        }
        public void DoSecondCrutch()
        {
            if (window != null)
                window.DoSecondCrutchAction();
            else
                Debug.LogError("Window is null couldn't do crutch");
        }

		public void TutorialFirstDay()
		{
		}
    }
}
