/*
 * Colours a label by whether the hint selector holds any hints, recolouring on each
 * HintCountChanged. Subscribing in Start, after the selector's Awake has created its list, lets
 * the first read of Hints succeed.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class HintWarningLabel : MonoBehaviour
    {
        [SerializeField]
        private HintSelector hintSelector;

        [SerializeField]
        private UILabel label;

        [SerializeField]
        private Color noHintColor;

        [SerializeField]
        private Color hintColor;

        private void Start()
        {            
            hintSelector.HintCountChanged += OnHitCountChanged;
            UpdateLabelColor();
        }

        private void OnHitCountChanged()
        {
            UpdateLabelColor();
        }

        private void UpdateLabelColor()
        {
            label.color = (hintSelector.Hints.Count > 0) ? hintColor : noHintColor;
        }           
    }
}
