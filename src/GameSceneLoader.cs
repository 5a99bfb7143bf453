/*
 * Loads levels and scenes through a lazily created shared instance. LoadLevel first checks that
 * the player has lives. If so, Load locks the GUI and asks the model manager to load the level
 * data. Its callback unlocks the GUI and, on success, stores the level and selector in
 * LobbyToInGamePasser and loads the chosen scene or InGame; on failure it returns to the Lobby.
 * The service properties resolve their objects on every access rather than caching them.
 */
using Assets.modules.BillingModule_git;
using Assets.modules.utils;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using GEM;
using SceneLoader;
using UnityEngine;
using BillingModule;

public class GameSceneLoader
{
	private static GameSceneLoader _self;
	public string LevelResourcePopup = "GetLifes/jb_GetLifesPopup";
	public string PassedLevelPopup = "BeatYourScore/jb_BeatYourScorePopup";
	public string NewLevelPopup = "BeatYourScore/jb_BeatYourScorePopup";
	protected CommonGEModelManager _modelManger
	{
		get
		{
			var ab = (AbstractGEManager) ComponentProvider.GetProviderComponent (typeof(AbstractGEManager));
			return ab == null ? null : ab.getModelManager() as CommonGEModelManager;
		}
	}

	private PopupManager _popupManager
	{
		get{ return PopupManager.Instance;}
	}

	private LobbyToInGamePasser _lobbyToInGamePasser
	{
		get{return LobbyToInGamePasser.getInstance();}
	}

	private SceneLoaderManager _sceneLoader
	{
		get
		{
			return (SceneLoaderManager)ComponentProvider.GetProviderComponent (typeof(SceneLoaderManager));
		}
	}

	/// <summary>
	/// Returns false only when lives are missing and showPopups is false. When lives are missing
	/// and popups are allowed, it opens LevelResourcePopup and still returns true.
	/// </summary>
	public bool LoadLevel(LvlModel lvlModel, bool showPopups, string scene = "")
	{
		if (!CheckInGameResources(lvlModel)) 
		{
			if (!showPopups)
			{
				return false;
			}

			_popupManager.OpenPopup(LevelResourcePopup);
			return true;
		}
		Load (lvlModel, scene);
		return true;

	}

	public void LoadScene(GameSettingsModule.GameScenes gameScene, bool showPopups = false) 
	{
		if (_sceneLoader == null) 
		{
			return;
		}
		_sceneLoader.loadScene (GameSettingsModule.SceneGameSettings.Instance[gameScene], showPopups);
	}

	public void LoadSceneAndWaitForSync(GameSettingsModule.GameScenes gameScene, bool showPopups = false) 
	{
		if (_sceneLoader == null) 
		{
			return;
		}

		_sceneLoader.loadScene (GameSettingsModule.SceneGameSettings.Instance[gameScene], showPopups, true);
	}

	public static GameSceneLoader GetInstance()
	{
		return _self ?? (_self = new GameSceneLoader());
	}

	/// <summary>
	/// Takes effect only if no instance exists yet, so it must run before the first GetInstance. t
	/// needs a parameterless constructor and must derive from GameSceneLoader, or the cast throws.
	/// </summary>
	public static GameSceneLoader CreateInstance(System.Type t)
	{
		if (_self != null)
		{
			DebugConsole.Log ("GameSceneLoader instance already exists");
			return _self;
		}
		_self = (GameSceneLoader)System.Activator.CreateInstance(t);
		return _self;
	}

	public void Init(string levelResourcePopup)
	{
		this.LevelResourcePopup = levelResourcePopup;
	}

	private void OnCompleteLevel(LvlModel lvlModel){
		_popupManager.OpenPopup(PassedLevelPopup, (popup)=>
			{
				((Popups.ILevelPopup)popup).SetUp(lvlModel);
			}
		);

	}



	protected virtual bool CheckInGameResources(LvlModel lvlModel)
	{ 
		// Without a model manager the check fails, so LoadLevel takes the missing-lives path.
		if (_modelManger == null) 
		{
			return false;
		}

		var lifeUserData = this._modelManger.LifeResource.ResourceUserData;

		// Infinite lives pass whatever Value holds; otherwise at least one life is needed.
		return lifeUserData.IsInfinited || lifeUserData.Value > 0;
	}

	private void Load(LvlModel lvlModel, string scene)
	{
		Singleton<PopupManager>.Instance.LockGui(true);
		_modelManger.loadLvlInGameData(lvlModel, (aLvl, selector) => 
			{
				Singleton<PopupManager>.Instance.UnlockGui(true);
				if (aLvl.InGame != null) {

					LoadIngame(lvlModel, selector, scene);

				} else {
					Debug.LogWarning(string.Format ("inGameModel loading error"));
					LoadScene(GameSettingsModule.GameScenes.Lobby);
				}
			});
	}

	private void LoadIngame(LvlModel lvlModel, InGameSelectorModel selector, string scene)
	{
		_lobbyToInGamePasser.Reset ();
		_lobbyToInGamePasser.Targetlvl = lvlModel;
		_lobbyToInGamePasser.TargetSelector = selector;
		// The empty default from LoadLevel selects the InGame scene setting; any other value is
		// passed straight to the scene loader.
		if (scene != string.Empty) {
			_sceneLoader.loadScene (scene);
		} else {
			LoadScene (GameSettingsModule.GameScenes.InGame);
		}
	}

}
