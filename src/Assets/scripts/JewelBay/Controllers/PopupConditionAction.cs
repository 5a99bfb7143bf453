using System;
using Assets.Modules.PopupManager;
using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// A lobby action that opens a popup when its condition holds, and completes when that popup
    /// is closed. A condition that does not hold completes it at once as failed.
    /// </summary>
    public class PopupConditionAction : MonoBehaviour, IConditionAction
    {
        [SerializeField]
        private string popupResource;

        public string PopupResource
        {
            get { return popupResource; }
        }

        public event Action<IConditionAction, ActionStatus> ActionComplete;

        public virtual bool CheckCondition()
        {
            return !string.IsNullOrEmpty(popupResource);
        }

        public virtual bool StartAction()
        {
            if (!CheckCondition())
            {
                OnActionComplete(ActionStatus.Fail);
                return false;
            }
            OpenPopup();
            return true;
        }

        public virtual void OpenPopup()
        {
            PopupManager.Instance.OpenPopup(PopupResource, OnPopupOpen, null, OnPopupOpeningAborted);
        }

        /// <summary>
        /// Subclasses set the popup up here and call the base, which waits for it to close.
        /// </summary>
        protected virtual void OnPopupOpen(Popup popup)
        {
            popup.hidePopupEventHandler += OnPopupHidden;
        }

        protected virtual void Awake()
        {
        }

        protected void OnActionComplete(ActionStatus actionStatus)
        {
            if (ActionComplete != null)
            {
                ActionComplete(this, actionStatus);
            }
        }

        private void OnPopupHidden(Popup popup)
        {
            popup.hidePopupEventHandler -= OnPopupHidden;
            OnActionComplete(ActionStatus.Success);
        }

        private void OnPopupOpeningAborted(string popupName)
        {
            OnActionComplete(ActionStatus.Fail);
        }
    }
}
