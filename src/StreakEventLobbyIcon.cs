using Assets.modules.utils.timer;

using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

using PixelCrushers.DialogueSystem;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Lobby icon for the streak event. It waits for the controller to initialize. It stays visible
/// with a countdown only while the event is active, at least one level has been won without a loss,
/// and chests is false; otherwise it deactivates itself. While shown, it hides during Dialogue
/// System conversations and returns when they end if the event still qualifies, re-laying out the
/// grid each time. A click restarts the countdown and opens the start popup. On timeout it
/// unsubscribes from dialogue events and hides itself.
/// </summary>
public class StreakEventLobbyIcon : MonoBehaviour {
    [SerializeField]
    private string StreakEventStartPopup = "NewYearEvent/NYEventStart";

    [SerializeField]
    private NGUITimerView timerView;

    public UIGrid grid;

    private ITimer timer;
    private StreakEventController eventController;

    private static Action<Popup> fwp;

    void Start() {
        StartCoroutine(DoStart());
    }

    private IEnumerator DoStart() {
        eventController = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));

        // Polls once per frame until the controller reports it is initialized.
        while(!eventController.IsInited) {
            yield return null;
        }

        if(eventController.IsEventActive && eventController.MaxWonLevelsWithoutLose > 0
        && !eventController.chests) {
            RelaunchTimer();

            // Dialogue hooks are only added if a DialogueManager exists at this point.
            if(DialogueManager.HasInstance) {
                DialogueManager.Instance.ConversationStartedEvent += OnConversationStarted;
                DialogueManager.Instance.ConversationEndedEvent += OnConversationEnded;
            }
        }
        else {
            gameObject.SetActive(false);
        }
    }

    private void OnConversationEnded(ConversationController obj) {
        // Reshowing checks only event activity and the win count.
        if(eventController.IsEventActive && eventController.MaxWonLevelsWithoutLose > 0) {
            gameObject.SetActive(true);
            // UIGrid.Reposition lays out the siblings again, so neighbouring icons close the gap
            // or make room.
            if(grid != null) {
                grid.Reposition();
            }
        }
    }

    private void OnConversationStarted() {
        // Hidden for the duration of any conversation.
        gameObject.SetActive(false);
        if(grid != null) {
            grid.Reposition();
        }
    }

    public void OnClick() {
        RelaunchTimer();
        Singleton<PopupManager>.Instance.OpenPopup(StreakEventStartPopup, (popup) => {
            StreakEventStartPopup tempStreakEventPopup = popup as StreakEventStartPopup;
            tempStreakEventPopup.Init();
        }
        );
    }

    private void RelaunchTimer() {
        DateTime now = DateTime.Now;
        // Remaining time is measured against local DateTime.Now.
        TimeSpan timeToEnd = eventController.EndOfNYEventDateTime - now;

        // The timer is created and subscribed only once; later calls just restart its count.
        if(timer == null) {
            timer = new NotMonoBehaviourTimer();
            timer.TimeOutEvent += OnTimeOut;
        }

        // Seconds are rounded up, so 90.2 s becomes 91.
        timer.BeginCount(Convert.ToInt32(Math.Ceiling(timeToEnd.TotalSeconds)));
        timerView.Init(timer);
    }

    /// <summary>
    /// Unsubscribing here stops a later conversation end from making the icon visible again.
    /// </summary>
    private void OnTimeOut(ITimer timer) {
        if(DialogueManager.HasInstance) {
            DialogueManager.Instance.ConversationStartedEvent -= OnConversationStarted;
            DialogueManager.Instance.ConversationEndedEvent -= OnConversationEnded;
        }
        gameObject.SetActive(false);
    }

    private void OnDestroy() {
        if(DialogueManager.HasInstance) {
            DialogueManager.Instance.ConversationStartedEvent -= OnConversationStarted;
            DialogueManager.Instance.ConversationEndedEvent -= OnConversationEnded;
        }
    }
}
