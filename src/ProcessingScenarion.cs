/*
 * Pauses the game while popups are shown and resumes it once the popup stack is empty. Each popup
 * the PopupManager sets is hooked for its hide event. A running, undecided game pauses when a
 * popup appears, and a paused, undecided game resumes when a popup hides and none remain. Games
 * already won or lost are left alone, so result popups do not resume play. On destroy, the
 * handlers are removed from the manager and from every popup still in its stack.
 */
using UnityEngine;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;

public class ProcessingScenarion : MonoBehaviour 
{   
    private PopupManager popupManager;

    /// <summary>
    /// Resolved on every access, so each use checks it for null.
    /// </summary>
    public AbstractInGameCycleController inGameCycleController {
        get {
            return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController; 
        }
    }

    #region MonoBehaviour
    void Start()
    {
        popupManager = Singleton<PopupManager>.Instance;
        popupManager.setPopupEventHandler += onSetPopupEvent;
    }

    void onSetPopupEvent (Popup popup)
    {
        // The handler unhooks itself in onHidePopupEvent, so each popup holds it for only one
        // hide.
        popup.hidePopupEventHandler += onHidePopupEvent;

        if(inGameCycleController != null 
            && inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed
            && inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown)
        {           
            inGameCycleController.pause();
        } 
    }

    void onHidePopupEvent (Popup sender)
    {
        if (sender != null)
        {
            sender.hidePopupEventHandler -= onHidePopupEvent;
        }

        // Resuming waits until popupStack is empty, so a pause held across stacked popups ends
        // only when the last one hides.
        if(popupManager.popupStack.Count <= 0 
            && inGameCycleController != null 
            && inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.paused
            && inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown)
        {
            inGameCycleController.resume();
        }

    }

    void OnDestroy()
    {
        if (popupManager != null)
        {
            popupManager.setPopupEventHandler -= onSetPopupEvent;
            popupManager.popupStack.ForEach(delegate(Popup popup)
            {
                popup.hidePopupEventHandler -= onHidePopupEvent;
            });
        }
    }
    #endregion
}
