/*
 * Fires a Dialogue System trigger when a game event matches an inspector-set filter. processEvent
 * accepts the event only if every required argument is present with an equal string value. A
 * ConversationTrigger is started by a coroutine once no conversation is active, and any other
 * trigger is used at once as a QuestTrigger. The static mappers turn event-type and argument enums
 * into the strings that ClickEventSender also uses.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityUtils.GameEventModule;
using CommonEventParts;

public class TriggerExtensionComponent : MonoBehaviour {
    public DialogueEventStarter trigger;
    public RequieredEventDataNode TrackingEvent;

    public string GetEventTypeString(){
        return EventTypesEnumToString(TrackingEvent.eventType);
    }

    public virtual void processEvent(GameEventsArgs gameEventArgs){
        for( int i = 0; i < TrackingEvent.args.Count; i++){
            string argName = ArgTypesEnumToString(TrackingEvent.args[i].argType);
            // Each stored value must be a string, or the cast throws; a missing key or a different
            // value rejects the event. An empty args list accepts every event.
            if( !gameEventArgs.args.ContainsKey( argName ) ||  
                (string)gameEventArgs.GetArg( argName ) != TrackingEvent.args[i].argValue ){
                return;
            }
        }

        // trigger must be a ConversationTrigger or a QuestTrigger; any other DialogueEventStarter
        // fails the cast in the else branch.
        if( trigger is ConversationTrigger ){
            StartCoroutine(RunConversationTrigger((ConversationTrigger)trigger));
        }else{
            ((QuestTrigger)trigger).OnUse();
        }
    }

    /// <summary>
    /// Polls once per frame, so a trigger that arrives during a conversation starts right after
    /// that conversation ends.
    /// </summary>
    IEnumerator RunConversationTrigger(ConversationTrigger trigger){
        while(PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive){
            yield return null;
        }
        trigger.OnUse();
    }

    public static string EventTypesEnumToString(EventTypesEnum type){
        switch( type){
            case EventTypesEnum.BUSINESS_EVENT: return "BusinessEvent";
            case EventTypesEnum.DESIGN_EVENT: return "DesignEvent";
            case EventTypesEnum.PROGRESSION_EVENT: return "ProgressionEvent";
            case EventTypesEnum.RESOURCE_EVENT: return "ResourceEvent";
            case EventTypesEnum.DELAYED_EVENT: return "DelayedEvent";
            case EventTypesEnum.TOOLTIP_EVENT: return "TooltipEvent";
            case EventTypesEnum.QUEST_STATE_EVENT: return "QuestStateEvent";
            case EventTypesEnum.ISO_ACTION_EVENT: return "IsoActionEvent";
            case EventTypesEnum.SCENE_INITIALIZED_EVENT: return "SceneInitializedEvent";
        }
        // Unmapped event types give an empty string, but unmapped argument types give null, and a
        // null key makes the ContainsKey check throw.
        return string.Empty;
    }

    public static string ArgTypesEnumToString(EventArgsEnum type){
        switch( type){
            case EventArgsEnum.SUB_CATEGORY: return "SubCategory";
            case EventArgsEnum.RESULT: return "Result";
            case EventArgsEnum.DELAYED_ID: return "delayedId";
            case EventArgsEnum.FLOW_TYPE: return "flowType";
            case EventArgsEnum.RESOURCE_CURRENCY: return "resourceCurrency";
            case EventArgsEnum.AMOUNT: return "amount";
            case EventArgsEnum.ITEM_TYPE: return "itemType";
            case EventArgsEnum.ITEM_ID: return "itemId";
            case EventArgsEnum.MOD_NAME: return "modName";
            case EventArgsEnum.TRACK_PRICELESS: return "trackPriceLess";
            case EventArgsEnum.TRACK_EMPTY: return "trackEmpty";
            case EventArgsEnum.QUEST_NAME: return "questName";
            case EventArgsEnum.CATEGORY: return "Category";
            case EventArgsEnum.ISO_ACTION_EVENT_TYPE: return "IsoActionEventType";
            case EventArgsEnum.QUEST_ACTION_TYPE: return "QuestActionType";
            case EventArgsEnum.ARG_1: return "arg1";
        }
        return null;
    }
}
