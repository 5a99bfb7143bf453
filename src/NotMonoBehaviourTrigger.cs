/*
 * Base class for serializable triggers driven by game events. processEvent does nothing until the
 * scene's DialogueSystemController has its database initialized and the UserDataBinder is inited.
 * After that, it checks each incoming event against TrackingEvent's argument filters and calls the
 * virtual TryStart on a match. Subclasses decide what TryStart and Fire do; the base Fire only
 * sets fired. The two static methods turn event and argument enums into string names, and the
 * argument names serve as keys into the event's args.
 */
using CommonEventParts;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityUtils.GameEventModule;

[System.Serializable]
public class NotMonoBehaviourTrigger
{
    public Condition condition;
    public RequieredEventDataNode TrackingEvent;
    public bool fired = false;

    protected bool tryingToStart = false;
    
    public static string EventTypesEnumToString(CommonEventParts.EventTypesEnum type)
    {
        switch (type)
        {
            case CommonEventParts.EventTypesEnum.BUSINESS_EVENT:
                return "BusinessEvent";
            case CommonEventParts.EventTypesEnum.DESIGN_EVENT:
                return "DesignEvent";
            case CommonEventParts.EventTypesEnum.PROGRESSION_EVENT:
                return "ProgressionEvent";
            case CommonEventParts.EventTypesEnum.RESOURCE_EVENT:
                return "ResourceEvent";
            case CommonEventParts.EventTypesEnum.DELAYED_EVENT:
                return "DelayedEvent";
            case CommonEventParts.EventTypesEnum.TOOLTIP_EVENT:
                return "TooltipEvent";
            case CommonEventParts.EventTypesEnum.QUEST_STATE_EVENT:
                return "QuestStateEvent";
            case EventTypesEnum.ISO_ACTION_EVENT:
                return "IsoActionEvent";
            case EventTypesEnum.SCENE_INITIALIZED_EVENT:
                return "SceneInitializedEvent";
        }
        // Event types not listed here give an empty string.
        return string.Empty;
    }

	public static string ArgTypesEnumToString(CommonEventParts.EventArgsEnum type)
	{
		switch (type)
		{
			case CommonEventParts.EventArgsEnum.SUB_CATEGORY:
				return "SubCategory";
			case CommonEventParts.EventArgsEnum.RESULT:
				return "Result";
			case CommonEventParts.EventArgsEnum.DELAYED_ID:
				return "delayedId";
			case CommonEventParts.EventArgsEnum.FLOW_TYPE:
				return "flowType";
			case CommonEventParts.EventArgsEnum.RESOURCE_CURRENCY:
				return "resourceCurrency";
			case CommonEventParts.EventArgsEnum.AMOUNT:
				return "amount";
			case CommonEventParts.EventArgsEnum.ITEM_TYPE:
				return "itemType";
            case CommonEventParts.EventArgsEnum.ITEM_ID:
				return "itemId";
			case CommonEventParts.EventArgsEnum.MOD_NAME:
				return "modName";
			case CommonEventParts.EventArgsEnum.TRACK_PRICELESS:
				return "trackPriceLess";
			case CommonEventParts.EventArgsEnum.TRACK_EMPTY:
				return "trackEmpty";
			case CommonEventParts.EventArgsEnum.QUEST_NAME:
				return "questName";
			case CommonEventParts.EventArgsEnum.CATEGORY:
				return "Category";
			case CommonEventParts.EventArgsEnum.ISO_ACTION_EVENT_TYPE:
				return "IsoActionEventType";
			case CommonEventParts.EventArgsEnum.QUEST_ACTION_TYPE:
				return "QuestActionType";
			case CommonEventParts.EventArgsEnum.ARG_1:
				return "arg1";
        }
        // Argument types not listed here give null, unlike the empty string returned for event
        // types.
        return null;
    }

    public virtual void TryStart()
    {
        // Subclasses override this; the base version only returns and starts nothing.
        if (fired)
            return;
    }
    
    public virtual void Fire()
    {
        fired = true;
    }

    public virtual void processEvent (GameEventsArgs gameEventArgs)
    {
        DialogueSystemController dSCont = (DialogueSystemController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(DialogueSystemController));
        // Events arriving before the dialogue database or the user data is ready are dropped, not
        // queued.
        if (dSCont == null || !dSCont.IsDatabaseInitialized) {
            return;
        }

        UserDataBinder userDataBinder = (UserDataBinder)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(UserDataBinder));
        if (!userDataBinder.IsInited) {
            return;
        }

        //	Comparing current event args with waiting ones
        for (int i = 0; i < TrackingEvent.args.Count; i++)
        {
            // Every tracked argument must appear in the event with an equal string value. Extra
            // event arguments are ignored, and an empty filter list matches any event. For
            // example, a QUEST_NAME filter of intro looks up the key questName and passes only
            // when the event carries questName set to intro.
            string argKey = ArgTypesEnumToString(TrackingEvent.args[i].argType);
            if (!gameEventArgs.args.ContainsKey(argKey) || (string)gameEventArgs.GetArg(argKey) != TrackingEvent.args[i].argValue)
            {
                return;
            }
        }

        TryStart();
    }

    public string GetEventTypeString()
    {
        return EventTypesEnumToString(TrackingEvent.eventType);
    }
}
