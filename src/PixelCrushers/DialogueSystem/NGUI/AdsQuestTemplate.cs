/*
 * Quest log entry that turns its watch-button UI callback into a parameterless C# event for
 * subscribers.
 */
using System;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.NGUI;


namespace PixelCrushers.DialogueSystem.NGUI {

    public class AdsQuestTemplate : NGUIQuestTemplate {

        public event Action watchButtonClickEvent;

        public void OnWatchButtonClick() {
            watchButtonClickEvent?.Invoke();
        }
    }
}
