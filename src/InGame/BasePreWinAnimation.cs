/*
 * Hides in-game interface pieces before the win screen by triggering hide animations and NGUI
 * tweens. Subclasses override HideIngameParts to add grid effects and return how long the caller
 * should wait.
 */
using UnityEngine;
using Assets.scripts.inGame;
using System.Collections.Generic;

namespace InGame
{
    public class BasePreWinAnimation : MonoBehaviour
    {
        [SerializeField]
        [Header("Аниматоры исчезновения частей ингейма")]
        protected Animator topPanelAnimator;
        [SerializeField]
        protected Animator pauseBtnAnimator;
        [SerializeField]
        protected Animator magicAmuletAnimator;
        [SerializeField]
        protected ScrollSettingsPanel scrollSettingsPanel;

        [SerializeField]
        [Header("NGUI анимации")]
        protected List<UITweener> nguiTweeners;

        [SerializeField]
        [Header("Анимация панельки слева")]
        private TweenPosition leftPanelTween;
        [SerializeField]
        private float leftPanelTweenDelta = -430;

   
     

        /// <summary>
        /// Rebuilds the left panel's from and to values on each call, so the panel slides by
        /// leftPanelTweenDelta on x from wherever it sits now; with the default -430 it moves left.
        /// nguiTweeners must be a non-null list, although null entries are skipped.
        /// </summary>
        public virtual float HideIngameParts()
        {
            if(leftPanelTween != null)
            {
                Vector3 currPos = leftPanelTween.transform.localPosition;
                leftPanelTween.@from = currPos;
                leftPanelTween.to = new Vector3(currPos.x + leftPanelTweenDelta, currPos.y, currPos.z);
                leftPanelTween.PlayForward();
            }

            for (int i = 0; i < nguiTweeners.Count; i++)
            {
                if (nguiTweeners[i] != null)
                    nguiTweeners[i].PlayForward();
            }


            // Each Animator is enabled before its "hide" trigger is set, so the trigger can be
            // processed even if the animator was switched off.
            if (topPanelAnimator != null)
            {
                topPanelAnimator.enabled = true;
                topPanelAnimator.SetTrigger("hide");

            }

            if (pauseBtnAnimator != null)
            {
                pauseBtnAnimator.enabled = true;
                pauseBtnAnimator.SetTrigger("hide");
            }

            if (scrollSettingsPanel != null)
            {
                scrollSettingsPanel.enabled = true;
                scrollSettingsPanel.HidePanelSilent();
            }

            if (magicAmuletAnimator != null)
            {
                magicAmuletAnimator.enabled = true;
                magicAmuletAnimator.SetTrigger("hide");
            }

            // The base hiding does not ask the caller to wait.
            return 0f;
        }
    }
}
