/*
 * Routes game events to registered triggers by matching each event's "Type" argument against the
 * trigger's event type string. It subscribes to every event ("*") only while a quest scene is
 * loaded, and clears each trigger's fired flag on entering one. Callers take counted locks through
 * lockProcessing. While locked, events reach non-conversation triggers at once and are also
 * queued; when the last lock is released, the queued events are replayed to non-quest triggers.
 */
using Assets.Modules.utils.singletone;
using SceneLoader;
using System.Collections.Generic;
using UnityEngine;
using UnityUtils.GameEventModule;
using static PixelCrushers.DialogueSystem.DialogueManager;

public class DialogueEventManagerListener : MonoBehaviour, IGameEventObserver {
	public List<NotMonoBehaviourTrigger> triggersList = new List<NotMonoBehaviourTrigger>();
	/// <summary>
	/// Count of outstanding locks: each true assignment adds one and each false assignment removes
	/// one, so callers must pair them.
	/// </summary>
	private int locksCount=0;
	private bool _lockProcessing=false;
	private bool subscribed = false;
    
    /// <summary>
    /// Events received while locked, replayed in arrival order on unlock.
    /// </summary>
    Queue<KeyValuePair<string, GameEventsArgs>> eventsAwaiting = new Queue<KeyValuePair<string, GameEventsArgs>>();
    #region lockingProcess
    public bool lockProcessing
	{
		get
		{
			return _lockProcessing;
		}
		set 
		{
			if(value)
			{
				locksCount++;
			}
			else
			{
				locksCount--;
			}

			// Locked only while the count is positive; e.g. two true assignments then one false
			// leave the count at 1 and still locked, and a second false reaches 0 and flushes the
			// queue.
			_lockProcessing = locksCount <= 0 ? false : true;

            // Every false assignment that leaves the count at zero or below runs the flush, even
            // if nothing is queued.
            if(!_lockProcessing)
            {
                OnProcessingUnlocked();
            }
		}
	}
	#endregion

	private GameEventManager EventManager
	{
		get
		{
			return (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
		}
	}
	#region Implementation of IGameEventObserver

	void IGameEventObserver.OnCompleted( string eventId )
	{

	}

	void IGameEventObserver.OnError(GameEventsArgs gameEventArgs)
	{

	}

    void IGameEventObserver.OnNext( string eventId, GameEventsArgs gameEventArgs )
    {
        if(!_lockProcessing)
            ProcessEvent(eventId, gameEventArgs);
        else
        {
            // Non-conversation triggers react immediately; the same event is also kept so
            // conversation triggers can receive it after unlocking.
            ProcessEventForQuestTriggers(eventId, gameEventArgs);
            eventsAwaiting.Enqueue(new KeyValuePair<string, GameEventsArgs>(eventId, gameEventArgs));
        }
    }

    #endregion
    /// <summary>
    /// When new quest or conversation will be found it will be added to trigger lists
    /// </summary>
    /// <param name="trigger"></param>
    public void AddNewTrigger(NotMonoBehaviourTrigger trigger)
	{
		triggersList.Add(trigger);
	}

	void Start()
	{
		SceneLoaderManager SLManager = ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
		SLManager.TmpSceneLoaded += OnTmpSceneLoaded;
	}

	private void OnTmpSceneLoaded(string nextSceneName, string prevSceneName)
	{
		if (QuestSceneManager.IsQuestScene(nextSceneName))
		{
			// Resetting "fired" condition status in all loaded trigger
			ResetFired();
			if (!subscribed)
			{
				// The flag keeps consecutive quest scenes from subscribing more than once.
				EventManager.Subscribe(this, "*"); 
				subscribed = true;
			}
		}
		else if(subscribed)
		{
			EventManager.Unsubscribe(this, "*");
			subscribed = false;
		}
	}

	private void ProcessEvent(string eventId, GameEventsArgs gameEventArgs)
	{
        var args = gameEventArgs.args;
        // Walks backward so RemoveAt does not shift entries not yet visited; triggers with a null
        // TrackingEvent are dropped from the list permanently.
        for (int i = triggersList.Count - 1; i >= 0 ; i--)
        {
            if(triggersList[i].TrackingEvent == null)
            {
                triggersList.RemoveAt(i);
                continue;
            }

            object typeValue;
            // An event without a string "Type" argument reaches no trigger.
            if (!args.TryGetValue("Type", out typeValue) || !(typeValue is string))
                continue;

            if (triggersList[i] != null && (typeValue as string) == triggersList[i].GetEventTypeString())
            {
                triggersList[i].processEvent(gameEventArgs);
            }
        }
	}

    private void ResetFired()
    {
        for (int i = triggersList.Count - 1; i >= 0; i--)
        {
            triggersList[i].fired = false;
        }
    }

    private void ProcessEventForQuestTriggers(string eventId, GameEventsArgs gameEventArgs)
    {
        var args = gameEventArgs.args;
        for (int i = triggersList.Count - 1; i >= 0; i--)
        {
            // Conversation triggers and those without a TrackingEvent are skipped here but, unlike
            // in ProcessEvent, stay in the list.
            if (triggersList[i] is NotMonoBehaviourConversationTrigger || triggersList[i].TrackingEvent == null)
                continue;

            object typeValue;
            if (!args.TryGetValue("Type", out typeValue) || !(typeValue is string))
                continue;

            if (triggersList[i] != null && (typeValue as string) == triggersList[i].GetEventTypeString())
            {
                triggersList[i].processEvent(gameEventArgs);
            }
        }
    }

	private void ProcessEventForConvTriggers(string eventId, GameEventsArgs gameEventArgs)
	{
        var args = gameEventArgs.args;
        for (int i = triggersList.Count - 1; i >= 0; i--)
        {
            // Quest-trigger instances are skipped, so a trigger that is neither kind receives a
            // locked event in both this pass and the quest pass.
            if (triggersList[i] is NotMonoBehaviourQuestTrigger || triggersList[i].TrackingEvent == null)
                continue;

            object typeValue;
            if (!args.TryGetValue("Type", out typeValue) || !(typeValue is string))
                continue;

            if (triggersList[i] != null && (typeValue as string) == triggersList[i].GetEventTypeString())
            {
                triggersList[i].processEvent(gameEventArgs);
            }
        }
	}

    private void OnProcessingUnlocked()
    {
        foreach (var kv in eventsAwaiting)
        {
            ProcessEventForConvTriggers(kv.Key, kv.Value);
        }
        // The queue is emptied after the replay, so each held event is replayed once.
        eventsAwaiting.Clear();
    }
}
