/*
 * Changes the state of the iso static object named in parameter 0 to the state named in parameter
 * 1. A true parameter 2 switches the state immediately through SetStateByName. Otherwise the
 * change goes through IsoFieldController.ChangeIsoStaticObjectState, and a SetTile game event is
 * broadcast. The special state name "currentState" reapplies the object's present state. Every
 * path ends the command before Start returns.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;
    using UnityUtils.GameEventModule;

    public class SequencerCommandSetTile : SequencerCommand
    {
        /// <summary>
        /// A reserved value of parameter 1, so no real state can be targeted under this name.
        /// </summary>
        public const string CURRENT_STATE = "currentState";

        public SequencerCommandSetTile()
        {
        }

        public void Start()
        {
            var objectName = GetParameter(0);
            var objectState = GetParameter(1);
            var immediately = GetParameterAsBool(2, false);

            if (string.IsNullOrEmpty(objectName))
            {
                SendErrorLog("Object name is null or empty");
                Stop();
                return;
            }

            if (string.IsNullOrEmpty(objectState))
            {
                SendErrorLog("Object state name is null or empty");
                Stop();
                return;
            }

            var iso = IsoFieldController.Instance.GetIsoFieldObjectByName(objectName) as AbstractIsoStaticObject;
            if (iso == null)
            {
                SendErrorLog("IsoField has not object " + objectName);
                Stop();
                return;
            }
            
            // The present state comes from the model's user data. If StateName is null, the name
            // falls back to StateList at StateInd. For example, StateName null and StateInd 2 use
            // StateList[2].name.
            if (objectState == CURRENT_STATE)
            {
                // An object with no model or user data has no current state to reapply, so the
                // command ends quietly without an error.
                if (iso.Model == null || iso.Model.UserData == null)
                {
                    Stop();
                    return;
                }

                var userData = iso.Model.UserData as IsoModelUserData;
                objectState = userData.StateName;
                if (objectState == null)
                {
                    objectState = iso.StateList[userData.StateInd].name;
                }
            }

            if (immediately)
            {
                // The immediate path checks that the state exists, but it does not send the
                // SetTile event; only the non-immediate branch notifies listeners.
                var set = iso.SetStateByName(objectState, true);
                if (!set)
                {
                    SendErrorLog("IsoObject " + objectName + " has not state " + objectState);
                    Stop();
                    return;
                }
            }
            else
            {
                IsoFieldController.ChangeIsoStaticObjectState(iso, objectState);
                SendSetTileEvent(objectName, objectState);
            }

            Stop();
        }

        /// <summary>
        /// Public and static so that other code can raise the same event. The event is registered
        /// under "SetTile" and carries four keys: Type, IsoActionEventType, IsoObjectName and
        /// IsoObjectStateName.
        /// </summary>
        public static void SendSetTileEvent(string objectName, string stateName)
        {
            var eventManager = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            var args = new GameEventsArgs();
            args.SetArg("Type", "IsoActionEvent");
            args.SetArg("IsoActionEventType", "SetTile");
            args.SetArg("IsoObjectName", objectName);
            args.SetArg("IsoObjectStateName", stateName);
            eventManager.Notify(eventManager.RegisterGameEvent("SetTile"), args);
        }
    }
}
