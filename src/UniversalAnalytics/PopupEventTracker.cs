/*
 * Records a "Show" design event whenever the assigned popup appears. The event is named by
 * _popupTrackName or, when that is empty, by the popup's object name.
 */
using UnityEngine;

namespace UniversalAnalytics {

    public class PopupEventTracker : MonoBehaviourEventTracker
    {
        public Assets.Modules.PopupManager.BaseNGUIPopup _popup;
        public string _popupTrackName;
        protected override void Awake()
        {
            base.Awake();
            if (_popup != null)
            {
                // With no popup assigned, nothing is subscribed and no event is ever sent.
                _popup.PopupAppeared += OnPopupShow;
            }
        }
        protected void OnPopupShow(Popup popup)
        {
            TrackPopupAppearance();
        }
        protected virtual void TrackPopupAppearance()
        {
            TrackDesignEvent("INITME", GameAnalyticsConstants.BusinessEvents.GetCurrentCart(), string.IsNullOrEmpty(_popupTrackName) ? _popup.name : _popupTrackName,  "Show");
		}

        protected override void OnDestroy()
        {
            if (_popup != null)
            {
                // Unsubscribing stops the popup from calling back into this destroyed tracker.
                _popup.PopupAppeared -= OnPopupShow;
            }
            base.OnDestroy();
        }
    }
}
