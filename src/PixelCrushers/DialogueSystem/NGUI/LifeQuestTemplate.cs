/*
 * Quest log entry for one collectable life. It starts a timer view from the shared bonus timer,
 * and relays its take button and the end of its hide animation as events that carry the entry
 * itself. It also toggles a tweener when lives are at max.
 */
using System;
using Assets.modules.utils.timer;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI {

    public class LifeQuestTemplate : NGUIQuestTemplate {

        public event Action<LifeQuestTemplate> TakeButtonClicked;
        public event Action<LifeQuestTemplate> TemplateDisappeared;

        public NGUITimerView timerView;
        public Animator animator;
        public UITweener lifeAtMaxTweener;



        public void InitLifeQuest(ITimer bonusTimer) {
            timerView.Init(bonusTimer);
        }

        public void OnTakeButtonClicked() {
            if (TakeButtonClicked != null) {
                TakeButtonClicked(this);
            }
        }

        public void OnTemplateDisappeared() {
            if (TemplateDisappeared != null) {
                TemplateDisappeared(this);
            }
        }

        public void OnLifeAtMax() {
            // Toggle plays the tweener in the opposite direction each time it is called.
            lifeAtMaxTweener.Toggle();
        }
    }
}
