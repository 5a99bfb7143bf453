/*
 * Implements a select-all button for the UIToggles among toggleRoot's children: if any toggle is
 * off, all are turned on; otherwise all are turned off.
 */
using UnityEngine;
using System.Linq;

namespace LevelCloning
{
    public class SelectAllButtonController : MonoBehaviour
    {
        [SerializeField]
        UIGrid toggleRoot;

        public void OnSelectAllButtonClick()
        {
            // Children without a UIToggle are skipped, and with no toggles the else branch has
            // nothing to change. Example: with three toggles and one off, all three become on, and
            // pressing again turns all three off.
            var unselectedToggle = toggleRoot.GetChildList().Select(
                (Transform ch) => {
                    return ch.GetComponent<UIToggle>();
                }).FirstOrDefault((UIToggle tgl)=> {
                    return tgl != null && !tgl.value;
                });
            if (unselectedToggle != null)
            {
                SetToogleValues(true);
            }
            else
            {
                SetToogleValues(false);
            }
        }

        void SetToogleValues(bool val)
        {
            foreach (var ch in toggleRoot.GetChildList())
            {
                var toggle = ch.GetComponent<UIToggle>();
                if (toggle != null)
                {
                    toggle.value = val;
                }
            }
        }
    }
}
