/*
 * Mirrors the grid input lock onto a set of locker objects, showing them while input is locked and
 * hiding them when it is unlocked. It also closes the settings panel when a lock starts. It
 * subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.PlayerGridInputController;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;

public class SettingPanelLocker : MonoBehaviour 
{
    [SerializeField] private GameObject[] lockers;
    [SerializeField] private ScrollSettingsPanel scrollSettingsPanel;
    
    private ShuffleInGameCycleController controller;
    
    void Start()
    {
        controller = SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
        controller.GridInputController.LockControlChanged += OnLockControlChanged;
    }
    
    private void OnLockControlChanged(bool isLock)
    {
        // Every locker gets the same flag, so the loop order has no effect.
        for( int i = lockers.Length -1 ; i >=0  ; i--)
        {
            lockers[i].SetActive(isLock);
        }
        
        // Unlocking leaves the panel as it is.
        if(scrollSettingsPanel != null && isLock)
        {
            scrollSettingsPanel.HidePanel();
        }
    }
    
    void OnDestroy()
    {
        if(controller != null && controller.GridInputController != null) 
        {
            controller.GridInputController.LockControlChanged -= OnLockControlChanged;
        }
    }
}
