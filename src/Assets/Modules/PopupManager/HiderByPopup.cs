/*
 * Hides all children of its object while any popup named in the list is open, and shows them again
 * once none is. It listens to the PopupManager singleton's popup-set and popup-closed events. On
 * each event it rechecks the whole list rather than inspecting the popup passed in.
 */
using UnityEngine;

using Assets.Modules.utils.singletone;

namespace Assets.Modules.PopupManager
{
    public class HiderByPopup : MonoBehaviour
    {
        [Header("При каких попапах прятать детей объекта")]
        [SerializeField]
        string[] popups;

        PopupManager mgr;
        /// <summary>
        /// Records whether this component last hid the children, so each state change touches them
        /// only once. Showing re-activates every child, including ones that were inactive before
        /// hiding.
        /// </summary>
        bool hidden;

        void Start()
        {
            mgr = Singleton<PopupManager>.Instance;
            mgr.setPopupEventHandler += OnPopupChanged;
            mgr.PopupClosed += OnPopupChanged;
        }

        void OnDestroy()
        {
            // Re-read here so that an absent manager at destruction skips the unsubscribe instead
            // of throwing.
            mgr = Singleton<PopupManager>.Instance;
            if (mgr == null) return;

            mgr.setPopupEventHandler -= OnPopupChanged;
            mgr.PopupClosed -= OnPopupChanged;
        }

        void OnPopupChanged(Popup obj)
        {
            bool shouldhide = CheckShouldHide(); 

            if (shouldhide && !hidden)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (transform.GetChild(i) == null || transform.GetChild(i).gameObject == null) continue;
                    transform.GetChild(i).gameObject.SetActive(false);
                }

                hidden = true;
                return;
            }
            if (!shouldhide && hidden)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (transform.GetChild(i) == null || transform.GetChild(i).gameObject == null) continue;
                    transform.GetChild(i).gameObject.SetActive(true);
                }

                hidden = false;
            }

        }

        bool CheckShouldHide()
        {
            // A null list or a null manager means nothing is hidden; null names in the list are
            // skipped.
            if (popups == null || mgr == null) return false;

            for (int i = 0; i < popups.Length; i++)
            {
                if (popups[i] == null) continue;
                if (mgr.IsPopupOpened(popups[i]))
                {
                    return true;
                } 
            }
            
            return false;
        }
    }
}
