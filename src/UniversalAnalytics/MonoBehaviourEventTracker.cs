/*
 * Reports clicks on chosen UI buttons as design events. In Awake it fetches the GameEventManager
 * and attaches one shared click handler to every configured button. On a click, the handler uses
 * UIButton.current to find which entry fired and notifies the manager, filling empty fields with
 * defaults.
 */
namespace UniversalAnalytics
{
    using Assets.Modules.utils.singletone;
    using UnityEngine;
    using UnityUtils.GameEventModule;

    public class MonoBehaviourEventTracker : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry for one tracked button; an empty category, subCategory or outcome falls
        /// back to a default when the click is sent.
        /// </summary>
        [System.Serializable] public struct ButtonClickTrack
        {
            public UIButton button;
            public string category;
            public string subCategory;
            public string outcome;
        }

        public ButtonClickTrack[] _buttonsToTrack;

        protected GameEventManager _eventManager;

        protected virtual void Awake()
        {
            _eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            if (_buttonsToTrack != null)
            {
                for (int i = 0; i < _buttonsToTrack.Length; i++)
                {
                    if (_buttonsToTrack[i].button == null)
                        continue;

                    // All buttons share OnButtonClick, so the click source is found later from
                    // UIButton.current; entries without a button are skipped.
                    _buttonsToTrack[i].button.onClick.Add(new EventDelegate(OnButtonClick));
                }
            }
        }

        protected virtual void OnButtonClick()
        {
            TrackButtonClick();
        }

        /// <summary>
        /// Button click tracking
        /// </summary>
        protected virtual void TrackButtonClick()
        {
            int index = GetClickedButtonIndex();

            if (index == -1)
                return;

            // Defaults: category becomes the current cart from GameAnalyticsConstants, subCategory
            // the button object's name, and outcome "Click". The event is always sent under the
            // name INITME.
            TrackDesignEvent("INITME",
                string.IsNullOrEmpty(_buttonsToTrack[index].category) ? GameAnalyticsConstants.BusinessEvents.GetCurrentCart() : _buttonsToTrack[index].category,
                string.IsNullOrEmpty(_buttonsToTrack[index].subCategory) ? _buttonsToTrack[index].button.name : _buttonsToTrack[index].subCategory,
                string.IsNullOrEmpty(_buttonsToTrack[index].outcome) ? "Click" : _buttonsToTrack[index].outcome);
        }

        protected int GetClickedButtonIndex()
        {
            for (int i = 0; i < _buttonsToTrack.Length; i++)
            {
                // Returns the first entry whose button is the one currently firing, or -1 when
                // none matches, in which case nothing is tracked.
                if (UIButton.current == _buttonsToTrack[i].button)
                {
                    return i;   
                }
            }
            return -1;
        }

        public void TrackDesignEvent(string eventName, string category, string subCategory, string outcome)
        {
            DesignEventArgs args = new DesignEventArgs(category, subCategory, outcome);
            // The event name is registered on each call, and the design arguments are sent with
            // it.
            _eventManager.Notify(_eventManager.RegisterGameEvent(eventName), args);
        }

        protected virtual void OnDestroy()
        {
            
        }
    }
}
