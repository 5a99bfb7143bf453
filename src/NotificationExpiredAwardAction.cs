/*
 * DoAction stores the callback and subscribes to active-scene changes instead of acting at once.
 * Each time the active scene becomes the lobby scene named in SceneGameSettings, a coroutine waits
 * for loading and any dialogue conversation to end, then for ten frames in a row with no tutorial,
 * popup or conversation. It then opens the award popup with awardCount, calls the stored callback
 * from the popup delegate and unsubscribes from scene changes.
 */
using System;
using UnityEngine;
using System.Collections;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using SceneLoader;
using GameSettingsModule;


public class NotificationExpiredAwardAction : NotificationExpiredAction
{
	Action actionOnFinish;


	/// <summary>
	/// Popup resource name and award amount are serialized, so they can be set per instance in the
	/// inspector.
	/// </summary>
	[SerializeField] string newAwardPopupName = "Newaward/NewAwardPopup";
	[SerializeField] public int awardCount = 500;

	public override void DoAction(Action doAction)
	{
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
		actionOnFinish = doAction;
	}

	void SceneManager_activeSceneChanged(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.Scene arg1)
	{
		if (!IsSceneLobby)
			return;

		OnLobby();
	}

	static bool IsSceneLobby
	{
		get
		{
			return GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Lobby] == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		}
	}

	void OnLobby()
	{
		StartCoroutine(WaitingCoroutine());
	}
	IEnumerator WaitingCoroutine()
	{
		var dialogueFactory = (DialogueFactoriesController)SceneComponentProvider.GetComponent(typeof(DialogueFactoriesController));
		var sceneLoaderManager = ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;

		while (sceneLoaderManager.IsLoading)
		{
			yield return null;
		}

		yield return null; yield return null; yield return null;

		while (DialogueManager.IsConversationActive)
		{
			yield return null;
		}

		yield return null; yield return null; yield return null; yield return null;

		// The counter restarts whenever a tutorial, popup or conversation is active; a tutorial
		// seen at frame 7 resets it to 0, so ten more clear frames are needed.
		int numFrames = 0;
		while (numFrames < 10)
		{
			// Leaves without unsubscribing, so the next switch to the lobby starts the wait again.
			if (sceneLoaderManager.IsLoading)
			{
				//Интерфейс начал загрузку.
				yield break;
			}

			yield return null;
			numFrames++;

			if (Assets.Scripts.Lobby.AbstractLobbyTutorial.IsTutorialRunning ||
				Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.IsPopupOpenedOrOpening ||
				DialogueManager.IsConversationActive)
			{
				//Туториалы и попапы проверяются после другого момента времени.
				numFrames = 0;
			}
		}
		Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.OpenPopup
			(newAwardPopupName, (Popup popup) =>
			{
				// The award count is passed as a string and is the popup's only init argument.
				popup.ObjectiveInit(new object[] { awardCount.ToString() });

				if (null != actionOnFinish)
				{
					actionOnFinish.Invoke();
				}
			});

		
		// Runs as soon as OpenPopup returns, whether or not the popup delegate has already been
		// called.
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
	}
	
	static Assets.scripts.gameModules.gameSettings.GameSettings gameSettings {
		get {
			return  ComponentProvider.GetProviderComponent(typeof(Assets.scripts.gameModules.gameSettings.GameSettings)) as Assets.scripts.gameModules.gameSettings.GameSettings;
		}
	}
}
