/*
 * Decides which cocktail-event step the lobby scenario runs next. It can activate the event with
 * an opening conversation, play reward conversations at milestones, or close the event with a win
 * or lose conversation. TryExecute reads all state from the scene's CocktailEventController and
 * returns true when it started or closed something, or when it played a conversation. The
 * controller's start and finish timer events are routed to OnReadyForExecutionEvent, so the
 * scenario is prompted when the window opens or closes.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class CocktailScenarioItem : AbstractScenarioItem
{
    private CocktailEventController eventController;
    /// <summary>
    /// A global pref, not tied to any event date, that marks the first-ever meeting conversation as
    /// chosen.
    /// </summary>
    private const string FIRST_START_HAPPENS_KEY = "first_cocktail_happens";

    [SerializeField] private List<AbstractScenarioItem> InnerScreenplayItems = new List<AbstractScenarioItem>();

	[SerializeField] private string firstStartScreenplay = "event_meeting";
	[SerializeField] private string nextStartScreenplay = "event_next_start";
	[SerializeField] private string loseScreenplay = "event_lose";
	[SerializeField] private string winScreenplay = "event_win";

    /// <summary>
    /// Progress values that earn a mid-event conversation, keyed by levels gained.
    /// </summary>
    private Dictionary<int, string> rewardScreenplays = new Dictionary<int, string>()
    {
        {3, "event_win_lvl3" },
        { 6, "event_win_lvl6" },
    };
    
    public override bool TryExecute()
    {
        // An event already won or lost for the current end date is never run again.
        if (Ended()) return false;

        if (EventActivated())
        {
            if (CheckActiveEventTimeConditions())
            {
                // Reaching 12 levels closes the event as won at once, even before it expires.
                if (IsWin())
                {
                    DisactivateEvent();
                    Win();
                    return true;
                } else
                {
                    return TryLaunchRewardScreenplay();
                }
            } else
            {
                // Expired: the event is closed as won if progress already reaches 12, otherwise as
                // lost.
                DisactivateEvent();
                if (!IsWin()) Lose(); else Win();
                return true;
            }
        } else
        {
            // Starting requires the day, level and quest gates plus more than 12 levels still left
            // to play.
            if (CheckEventActivationCondition() && eventController.CheckStartEventCondition())
            {
                return ActivateEvent();
            }
            else return false;
        }
    }

    private void Awake()
	{
		eventController = SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;
		eventController.eventFinishPossible += OnReadyForExecutionEvent;
		eventController.eventStartPossible += OnReadyForExecutionEvent;
	}

	private bool EventActivated()
	{
		return eventController.isActivated;
	}

    private bool CheckEventActivationCondition()
	{
		return eventController.CheckEventConditions();
	}

	private bool CheckActiveEventTimeConditions()
	{
		return !eventController.CheckIfCurrentEventExpired();
	}

	private bool Ended()
	{
		return eventController.isEnded;
	}

	private void DisactivateEvent()
	{
		eventController.DisactivateEvent();
	}


    private bool ActivateEvent()
    {
        eventController.ActivateEvent();
        Conversation conv;
        // If the chosen conversation is missing, false is returned although the event has already
        // been activated.
        if (!UserDataBinder.Instance.HasKey(FIRST_START_HAPPENS_KEY))
        {
            conv = DialogueManager.MasterDatabase.GetConversation(firstStartScreenplay);
            UserDataBinder.Instance.SavePrefsModifications(FIRST_START_HAPPENS_KEY, "1");
        } else
        {
            conv = DialogueManager.MasterDatabase.GetConversation(nextStartScreenplay);
        }
           
        if (conv == null) return false;

        DialogueManager.StartConversation(conv.Title);
        return true;
    }
    private void Win()
    {
	    eventController.Win();

        Conversation conv = DialogueManager.MasterDatabase.GetConversation(winScreenplay);
        if (conv == null) return;

        DialogueManager.StartConversation(conv.Title);
    }
    private void Lose()
    {
	    eventController.Lose();
        
        Conversation conv = DialogueManager.MasterDatabase.GetConversation(loseScreenplay);
        if (conv == null) return;

        DialogueManager.StartConversation(conv.Title);
    }

    private void OnDestroy()
	{
		// Unity's null check skips unsubscribing when this object or the controller is already
		// destroyed.
		if (this == null || eventController == null) return;

		eventController.eventFinishPossible -= OnReadyForExecutionEvent;
		eventController.eventStartPossible -= OnReadyForExecutionEvent;
	}

    private bool IsWin()
    {
        return eventController.GetProgress() >= CocktailEventController.LEVELS_IN_EVENT;
    }

    private bool TryLaunchRewardScreenplay()
    {
        int progress = eventController.GetProgress();

        string screenplayKey;

        // Plays each milestone conversation once. Progress 3 with nothing recorded plays
        // event_win_lvl3 and records 3, then false is returned until progress 6; values without an
        // entry, such as 4, return false.
        if (eventController.NeedCelebration(progress) && rewardScreenplays.TryGetValue(progress, out screenplayKey))
        {
            Conversation conv = DialogueManager.MasterDatabase.GetConversation(screenplayKey);
            
            if (conv == null) return false;

            DialogueManager.StartConversation(conv.Title);

            eventController.TrackRewardCelebration(progress);
            return true;
        }
        else
        {
            return false;
        }
    }
}
