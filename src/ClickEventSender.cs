/*
 * Raises a game event set up in the inspector when Click is called. Click turns the serialized
 * event type and each argument type into the same strings TriggerExtensionComponent uses, and
 * copies each string value into a GameEventsArgs. It then registers the type with the
 * GameEventManager from ComponentProvider and passes the returned id to Notify.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;
using CommonEventParts;


public class ClickEventSender : MonoBehaviour
{
    public GameEventManager _eventManager;

    [SerializeField]
    EventDataNode sendingEvent;

    public void Click() 
    {
        GameEventsArgs eventArgs = new GameEventsArgs();
        string type = TriggerExtensionComponent.EventTypesEnumToString( sendingEvent.EventType );

        for( int i = 0; i < sendingEvent.Args.Count; i++)
        {
            // Each argType must have a name mapping; an unmapped one gives a null key, which the
            // args dictionary rejects with ArgumentNullException.
            eventArgs.SetArg( 
                TriggerExtensionComponent.ArgTypesEnumToString( sendingEvent.Args[i].argType ), 
                sendingEvent.Args[i].argValue );
        }

        GameEventManager eventManager = (GameEventManager)ComponentProvider.GetProviderComponent( typeof( GameEventManager ) );
        string eventId = string.Empty;
        eventId = eventManager.RegisterGameEvent( type );

        eventManager.Notify(eventId, eventArgs);
    }

    [System.Serializable]
    public class EventDataNode
    {
        public EventTypesEnum EventType = default;
        public List<EventArgs> Args;
    }

    [System.Serializable]
    public class EventArgs
    {
        public EventArgsEnum argType;
        public string argValue;
        public string argTypeString;
    }
}
