/*
 * Colours one marked cell of a bear area. IsEditing sets the background alpha to full or to
 * inactiveAlpha, and IsValid tints it white or red, taking its alpha from the stored editing
 * state. Both setters are write-only.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class BearMarker : MonoBehaviour
    {
        [Range(0, 1)]
        public float inactiveAlpha;

        public UILabel markerText;
        public UIWidget bg;

        bool isEditing;

        public bool IsEditing
        {
            set
            {
                if (value)
                {
                    bg.alpha = 1;
                }
                else
                {
                    bg.alpha = inactiveAlpha;
                }

                isEditing = value;
            }
        }

        public bool IsValid
        {
            set
            {
                if (value)
                {
                    bg.color = new Color(1, 1, 1, isEditing ? 1 : inactiveAlpha);
                }
                else
                {
                    bg.color = new Color(1, 0, 0, isEditing ? 1 : inactiveAlpha);
                }
            }
        }
    }
}
