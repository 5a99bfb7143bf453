/*
 * Turns off a user profile's permission to change quest focus group once a quest reaches the
 * success, building, ready-to-abandon or abandoned state. Start polls once per frame until a
 * GameEventManager is registered, then subscribes this component to QuestStateEvent, whose events
 * arrive in OnNext.
 */
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Modules.utils.singletone;
using System.Collections;
using UnityEngine;
using UnityUtils.GameEventModule;
using PixelCrushers.DialogueSystem;

public class FocusGroupChangeDisabler : MonoBehaviour, IGameEventObserver
{
    public void OnCompleted(string eventId)
    {
        
    }

    public void OnError(GameEventsArgs gameEventArgs)
    {
        
    }

    public void OnNext(string eventId, GameEventsArgs gameEventArgs)
    {
        // The event must carry a QuestState under "questState"; otherwise the unboxing cast
        // throws.
        QuestState newQuestState = (QuestState)gameEventArgs.GetArg("questState");

        if (newQuestState == QuestState.Success
            || newQuestState == QuestState.BuildingInProcess
            || newQuestState == QuestState.ReadyToBeAbandoned
            || newQuestState == QuestState.Abandoned)
        {
            UserProfileController upController = (UserProfileController)ComponentProvider.GetProviderComponent(typeof (IUserProfileController));

            // Saving only when the flag is still set means repeated qualifying events do not save
            // the profile again.
            if (upController.UserProfile.QuestFocusGroupChangeAllowed)
            {
                upController.UserProfile.QuestFocusGroupChangeAllowed = false;
                upController.UserProfile.SaveUserProfile();
            }            
        }
    }

    IEnumerator Start()
    {
        while (true)
        {
            GameEventManager eManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

            if (eManager == null)
            {
                // Yielding null waits one frame before asking again.
                yield return null;
            }
            else
            {
                eManager.Subscribe(this, "QuestStateEvent");

                // Subscribes once, after which the coroutine ends.
                break;
            }
        }
    }
}
