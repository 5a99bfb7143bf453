/*
 * Hides a settings panel and this object as soon as the player starts a selection or the grid
 * input lock changes. Both handlers are attached while the object is enabled and removed when it
 * is disabled. The controller is resolved in Awake, before the first OnEnable.
 */
using UnityEngine;
using Assets.Scripts.inGame;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
public class HideScrollSettingsPanel : MonoBehaviour 
{
    [SerializeField] private ScrollSettingsPanel scrollSettingsPanel;

    ShuffleInGameCycleController controller;

    void Awake()
    {
        controller = SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController))
            as ShuffleInGameCycleController;       
    }

    void OnStartSelectionEvent(CellPosition cp)
    {
        if(scrollSettingsPanel != null)
        {
            scrollSettingsPanel.HidePanel();
            // Deactivating this object triggers OnDisable, which removes both handlers until the
            // object is enabled again.
            gameObject.SetActive(false);
        }
    }

    void OnLockControlChangedEvent(bool locker)
    {
        scrollSettingsPanel.HidePanel();
        gameObject.SetActive(false);
    }

    
    void OnEnable()
    {        
        // Without a controller or a shuffle input controller, neither handler is attached, so
        // nothing here hides the panel.
        if(controller != null && controller.shuffleInputController != null)
        {
            controller.shuffleInputController.startSelectionEventHandler += OnStartSelectionEvent;
            controller.GridInputController.LockControlChanged += OnLockControlChangedEvent;
        }
    }    

    void OnDisable()
    {
        if(controller != null && controller.shuffleInputController != null)
        {
            controller.shuffleInputController.startSelectionEventHandler -= OnStartSelectionEvent;
            controller.GridInputController.LockControlChanged -= OnLockControlChangedEvent;
        }
    }
}
