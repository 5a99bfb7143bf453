/*
 * Handles the Escape/back key by closing the active popup, or in-game by closing the settings
 * panel or offering the pre-exit popup, or elsewhere by opening the exit-game popup. Update polls
 * the key and throttles it, then OnButtonPressed picks one action from the popup state and the
 * active scene. IsInitialize blocks everything in the Lobby and Cafe scenes until their dialogue
 * factories and the iso field report initialized.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using Assets.scripts.lobby.popups;
using Assets.scripts.inGame;
using Assets.Scripts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.Lobby;

public class BackButtonController : MonoBehaviour
{

	private const float PRESS_DELAY = 1f; // second

    [SerializeField]
    private string exitGamePopup;
    [SerializeField]
    private string exitInGamePopup;

    private float lastPressed;

	void Update ()
	{
		if (Input.GetKey(KeyCode.Escape))
		{
            // GetKey stays true on every frame the key is held, so this limits a held key to one
            // action per second of real time, which keeps running while Time.timeScale is changed.
            // Because lastPressed starts at 0, presses in the first second after startup are
            // ignored.
            if (Time.realtimeSinceStartup - lastPressed > PRESS_DELAY)
            {		
                OnButtonPressed();
                lastPressed = Time.realtimeSinceStartup;
            }
		}
	}

	private void OnButtonPressed()
	{
        if (!IsInitialize())
            return;
        PopupManager popupManager = Assets.Modules.utils.singletone.Singleton<PopupManager>.Instance;
		if (popupManager == null) return;
		if (popupManager.ActivePopup != null) 
		{
            BaseNGUIPopup nguiPopup = popupManager.ActivePopup as BaseNGUIPopup;
            // While a WinPopup is on top, back does nothing.
            if (nguiPopup is WinPopup)
            {
                return;
            }
            // Popups that are not BaseNGUIPopup are closed directly through the manager instead of
            // through their own close handler.
            if (nguiPopup != null)
			{
				nguiPopup.onCloseButton();
			}
			else 
			{
				popupManager.closePopup(popupManager.ActivePopup);
			}
		} 
		else if(SceneManager.GetActiveScene().name == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame])
        {
            ScrollSettingsPanel settingsPanel = (ScrollSettingsPanel)SceneComponentProvider.GetComponent(typeof(ScrollSettingsPanel));
            if(settingsPanel != null && settingsPanel.IsOpened)
            {
                settingsPanel.OnButtonClick();
            }
            else
            {
                BaseInGameCycleController inGameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
                // The pre-exit popup is only offered when no popup is open and the match has no
                // result yet.
                if (inGameCycleController != null && popupManager.popupCount == 0 && inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown)
                {
                    LoseScenario loseScenario = GameObjectUtils.findComponent<LoseScenario>("inGameScenearios");
                    if (loseScenario != null && inGameCycleController.CurrentInGameState >= AbstractInGameCycleController.InGameState.notInited)
                    {
                        loseScenario.displayPreExitPopup();
                    }
                    else
                    {
                        Debug.LogWarning(String.Format("FindObjectOfType<LoseScenario>() == null!"));
                    }
                }
            }
        }
		else
		{
            ImageSelectUI imageSelectUI = ComponentProvider.GetProviderComponent(typeof(ImageSelectUI)) as ImageSelectUI;
            // The exit popup opens only when no popup is open, no dialogue conversation is
            // running, and the image selection UI is missing or inactive.
            if(popupManager.popupCount == 0 && !PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive)
            {
                if(imageSelectUI == null || !imageSelectUI.isActiveAndEnabled)
                {
                    popupManager.OpenPopup(exitGamePopup);
                }
            }
		}
	}

    private bool IsInitialize()
    {
        // Scenes other than Lobby and Cafe count as ready at once.
        if (SceneManager.GetActiveScene().name == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Lobby] ||
            SceneManager.GetActiveScene().name == GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Cafe])
        {
            DialogueFactoriesController dialogueFactoriesController = SceneComponentProvider.GetComponent(typeof(DialogueFactoriesController)) as DialogueFactoriesController;
            if(dialogueFactoriesController == null || !dialogueFactoriesController.Initialized)
            {
                return false;
            }

            if(IsoFieldController.Instance == null || !IsoFieldController.Instance.Initialized)
            {
                return false;
            }
        }
        return true;
    }
}
