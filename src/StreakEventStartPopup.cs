/*
 * Popup that shows the time left in the event and the reward boxes. Init resolves the controller
 * once, starts a countdown to the event end on a reused timer, and hides boxes already passed. On
 * timeout the popup closes itself through onCloseButton.
 */
using Assets.modules.utils.timer;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using System;
using UnityEngine;

public class StreakEventStartPopup : BaseNGUIPopup {
    [SerializeField]
    private GameObject[] rewards;
    [SerializeField]
    private NGUITimerView timerView;
    private StreakEventController eventController;
    private ITimer timer;
    
    public void Init() {
        if(eventController == null) {
            eventController = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));
        }
        DateTime now = DateTime.Now;
        // Remaining time is measured against local DateTime.Now; the seconds are rounded up when
        // the countdown starts.
        TimeSpan timeToEnd = eventController.EndOfNYEventDateTime - now;
        
        if (timer == null)
        {
            timer = new NotMonoBehaviourTimer();
            timer.TimeOutEvent += OnTimeOut;
        }
        timer.BeginCount(Convert.ToInt32(Math.Ceiling(timeToEnd.TotalSeconds)));
        timerView.Init(timer);


        MakeBoxesView();
    }

    private void MakeBoxesView() {
        int progress = eventController.GetProgress()-1;

        // Hides the first GetProgress()-1 boxes, but never the last one. With four boxes and
        // progress 5, only indices 0 to 2 are hidden. Boxes are never reactivated here.
        for (int i = 0; i < progress && i < rewards.Length -1; i++)
        {
            rewards[i].SetActive(false);
        }
    }

    private void OnTimeOut(ITimer timer)
    {
        onCloseButton();
    }
}
