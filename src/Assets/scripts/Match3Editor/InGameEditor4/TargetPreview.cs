/*
 * Shows one ElementLayout as a clickable preview: Init reparents the given layout under
 * elementLayoutParent, and a click raises Selected with this preview.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class TargetPreview : MonoBehaviour
    {
        [SerializeField]
        Transform elementLayoutParent;

        public ElementLayout ElementLayout { get; private set; }

        public event System.Action<TargetPreview> Selected;

        public void Init(ElementLayout elementLayout)
        {
            // Position and scale are reset after reparenting so the layout sits at the parent's
            // origin at unit scale, whatever its previous transform was.
            elementLayout.transform.parent = elementLayoutParent;
            elementLayout.transform.localPosition = Vector3.zero;
            elementLayout.transform.localScale = Vector3.one;

            ElementLayout = elementLayout;
        }

        public void _OnClick()
        {
            if (Selected != null)
                Selected(this);
        }
    }
}
