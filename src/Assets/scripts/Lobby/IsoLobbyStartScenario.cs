/*
 * Brings the lobby up in a fixed order and then runs one lobby scenario. Start pauses the offer
 * controller and idle manager, and WaitCoroutine holds the scene loader until four subsystems
 * report ready. It then initialises the camera and fog and sends the lobby events. Next it picks
 * the offer manager, sets up offers and fills Lua variables for dialogue scripts. DoScenario then
 * resumes idle behaviour and tries the scenario items. Last, it releases the loader and the offer
 * lock, clears isExecuting and raises ScenarioCompleted.
 */
using System;
using System.Collections;
using Assets.modules.utils.Json;
using Assets.Scripts.Lobby;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using Lobby;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Sales;
using SceneLoader;
using UnityUtils.GameEventModule;
using Debug = UnityEngine.Debug;
namespace Assets.Scripts.Lobby
{
	public class IsoLobbyStartScenario : MonoBehaviour
	{
		/// <summary>
		/// Lua variable names written by FillLuaVariables for dialogue scripts to read.
		/// </summary>
		public const string LAST_INGAME_RESULT = "lastInGameResult";
		public const string TURNS_REMAIN = "turnsRemain";
		public const string HOURS_SINCE_LAST_SESSION = "hoursSinceLastSession";

		/// <summary>
		/// Tried in array order by TryStartSomeCrunch; the first item whose TryExecute returns true
		/// ends the search, and idleItems are only tried when no crunch item succeeds.
		/// </summary>
		public AbstractScenarioItem[] crunchItems;
		public AbstractScenarioItem[] idleItems;
		/// <summary>
		/// Set true in Start and false near the end of DoScenario, so it reads true for the whole
		/// wait and setup.
		/// </summary>
		public bool isExecuting;
		/// <summary>
		/// Raised with this instance as the argument, after the loader and the offer controller
		/// have been released.
		/// </summary>
		public event Action<object> ScenarioCompleted;

		/// <summary>
		/// These providers are queried anew on every access rather than cached, so a component
		/// registered after this one still gets found.
		/// </summary>
		public IsoIdleManager IdleManager
		{
			get
			{
				return Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;
			}
		}
		public CameraController CameraController
		{
			get
			{
				return Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
			}
		}
		public FogOfWarManager FogOfWarManager
		{
			get
			{
				return Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(FogOfWarManager)) as FogOfWarManager;
			}
		}
		public OfferLobbyController OfferLobbyController
		{
			get
			{
				return Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(OfferLobbyController)) as OfferLobbyController;
			}
		}

		private void Awake()
		{
			Assets.Modules.utils.singletone.SceneComponentProvider.RegisterComponent(GetType(), this);
		}

		/// <summary>
		/// Offers and the idle manager are paused with this instance as the key; DoScenario resumes
		/// and unlocks them with the same key, so the calls must stay paired.
		/// </summary>
		void Start()
		{
			isExecuting = true;
			if (OfferLobbyController != null)
			{
				OfferLobbyController.LockOfferController(this);
			}
			IdleManager.StopIdleManager(this);
			StartCoroutine(WaitCoroutine());
		}

		/// <summary>
		/// Polls once per frame until the iso field, dialogue factories, dialogue database and user
		/// data binder all report ready; past 120 seconds it logs each flag every frame but keeps
		/// waiting.
		/// </summary>
		private IEnumerator WaitCoroutine()
		{
			DialogueFactoriesController dialogueFactoriesController = (DialogueFactoriesController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(DialogueFactoriesController));
			SceneLoaderManager sceneLoaderManager = Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
			if (sceneLoaderManager != null)
			{
				sceneLoaderManager.HoldLoader();
			}
			
			DialogueSystemController dialogueSystemController = (DialogueSystemController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(DialogueSystemController));
			UserDataBinder userDataBinder = (UserDataBinder)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(UserDataBinder));

			DebugConsole.Log("IsoLobbyStartScenario started holding loader");

			float startTime = Time.realtimeSinceStartup;
			while (IsoFieldController.Instance.Initialized == false || dialogueFactoriesController.Initialized == false || dialogueSystemController.IsDatabaseInitialized == false || userDataBinder.IsInited == false)
			{
				yield return null;
				float now = Time.realtimeSinceStartup;
				if (now - startTime > 120f)
				{
					DebugConsole.Log("Too long waiting for lobby to init:");
					DebugConsole.Log("IsoFieldController.Instance.Initialized: " + IsoFieldController.Instance.Initialized);
					DebugConsole.Log("dialogueFactoriesController.Initialized: " + dialogueFactoriesController.Initialized);
					DebugConsole.Log("dialogueSystemController.IsDatabaseInitialized: " + dialogueSystemController.IsDatabaseInitialized);
					DebugConsole.Log("userDataBinder.IsInited: " + userDataBinder.IsInited);
				}
			}
			yield return null;

			CameraController.Init();
			if (FogOfWarManager != null)
			{
				FogOfWarManager.Init();
			}

			// The lobby SceneInitializedEvent goes out only after the camera and fog are
			// initialised and before offers and Lua variables are set up.
			SendStartLobbyEvent();
			SendAssetBundleVariantEvent();

			yield return null;

			// Which offer manager runs is settled before the offer lobby controller is
			// initialised.
			TrySwitchMainOfferManager();

			if (OfferLobbyController != null)
			{
				OfferLobbyController.InitOfferLobbyController();
			}

			// Lua variables are filled before DoScenario so that scenario items, and any
			// conversation they start, can read them.
			FillLuaVariables();

			DoScenario(sceneLoaderManager);
		}
		private void DoScenario(SceneLoaderManager sceneLoaderManager)
		{
			if (IdleManager == null)
			{
				return;
			}
			IdleManager.Init();
			IdleManager.ResumeIdleManager(this);

			// Pushes a QuestStateEvent that carries only a Type argument straight to the
			// DialogueEventManagerListener's OnNext, without going through GameEventManager.
			SendFakeQuestState();
			var questController = Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(QuestController)) as QuestController;
			questController.TryFixBlockedQuests();
			if (((DayController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(DayController))) != null)
			{
				((DayController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(DayController))).Init();
			}
			// Scenario items are tried only when no conversation is running, so a conversation
			// already in progress takes precedence over crunch and idle items.
			if (!DialogueManager.IsConversationActive)
			{
				DoNonScreenplayStuff();
			}

			//fix for defQuests bug
			if (DialogueManager.ConversationController != null
				&& DialogueManager.ConversationController.ConversationModel.conversationName.StartsWith("defQuest"))
			{
				// The loader stays held whenever the active conversation's name starts with
				// defQuest; otherwise it is released here.
				DebugConsole.Log("IsoLobbyStartScenario defQuest screenplay detected, loader not released");
			}
			else
			{
				DebugConsole.Log("IsoLobbyStartScenario stopping holding loader");
				if (sceneLoaderManager != null)
				{
					sceneLoaderManager.StopHoldingLoader();
				}
			}

			// Allow special sales when everything's done
			if (OfferLobbyController != null)
			{
				OfferLobbyController.UnlockOfferController(this);
			}

			// isExecuting drops to false before ScenarioCompleted fires, so handlers already see
			// the scenario as finished.
			isExecuting = false;

			if (ScenarioCompleted != null)
			{
				ScenarioCompleted(this);
			}
		}

		private void DoNonScreenplayStuff()
		{
			bool isCrunchStarted = false;
			isCrunchStarted = TryStartSomeCrunch();
			if (!isCrunchStarted)
			{
				isCrunchStarted = TryStartSomeSpecialIdle();
			}
		}

		private bool TryStartSomeCrunch()
		{
			for (int i = 0; i < crunchItems.Length; ++i)
			{
				if (crunchItems[i].TryExecute())
				{
					return true;
				}
			}
			return false;
		}

		private bool TryStartSomeSpecialIdle()
		{
			// No idle item is tried when the lobby was reached from a quest scene; null entries in
			// idleItems are skipped.
			if (DialogueManager.QuestSceneManager.LobbyToLobbyPasser.fromQuestScene)
			{
				return false;
			}
			for (int i = 0; i < idleItems.Length; ++i)
			{
				if (idleItems[i] != null && idleItems[i].TryExecute())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When no in-game result is stored, LAST_INGAME_RESULT is set empty and TURNS_REMAIN is
		/// set to -1; otherwise both come from the stored event's arguments.
		/// </summary>
		private void FillLuaVariables()
		{
			LobbyToInGamePasser lobbyToInGamePasser = LobbyToInGamePasser.getInstance();
			if (lobbyToInGamePasser == null || lobbyToInGamePasser.LastInGameResultEventArgs == null)
			{
				DialogueLua.SetVariable(LAST_INGAME_RESULT, string.Empty);
				DialogueLua.SetVariable(TURNS_REMAIN, -1);
			}
			else
			{
				GameEventsArgs gameEvent = lobbyToInGamePasser.LastInGameResultEventArgs;
				string eventId = gameEvent.GetArg("eventId") as string;
				// Only these three event ids change LAST_INGAME_RESULT; any other id leaves
				// whatever value the variable already had.
				switch (eventId)
				{
					case "WinScenario.win":
						DialogueLua.SetVariable(LAST_INGAME_RESULT, "win");
						break;
					case "LoseScenario.lose":
						DialogueLua.SetVariable(LAST_INGAME_RESULT, "lose");
						break;
					case "LoseScenario.prematureExit":
						DialogueLua.SetVariable(LAST_INGAME_RESULT, "exit");
						break;
					default:
						break;
				}

				int step;
				// The turn count arrives as a string argument. For example, "3" sets 3, while a
				// missing, non-numeric or non-string value sets -1.
				if (int.TryParse(gameEvent.GetArg("inGameResourceStepType.left") as string, out step))
				{
					DialogueLua.SetVariable(TURNS_REMAIN, step);
				}
				else
				{
					DialogueLua.SetVariable(TURNS_REMAIN, -1);
				}
			}

			var sessionModels = Assets.Modules.utils.singletone.Singleton<UserProfileController>.Instance.UserProfile.SessionModels;
			// Hours from the previous session's end to the current session's start; e.g. an end at
			// 10:00 and a start at 13:30 give 3.5. With fewer than two sessions the variable is
			// not written here.
			if (sessionModels.Count >= 2)
			{
				UserSessionModel curSession = sessionModels[sessionModels.Count - 1];
				UserSessionModel prevSession = sessionModels[sessionModels.Count - 2];
				DialogueLua.SetVariable(HOURS_SINCE_LAST_SESSION, (curSession.StartTime - prevSession.EndTime).TotalHours);
			}
		}

		/// <summary>
		/// Four cases. Special manager requires disabling and common exists: Deinit it. Neither
		/// requires disabling nor exists: register a new OnferManager. Requires disabling with none
		/// present, or exists with no requirement: nothing changes.
		/// </summary>
		private void TrySwitchMainOfferManager()
		{
			OfferManager offerManager = Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(OfferManager)) as OfferManager;
			SpecialOfferManager specialOfferManager = Assets.Modules.utils.singletone.ComponentProvider
				.GetProviderComponent(typeof(SpecialOfferManager)) as SpecialOfferManager;
			bool isCommonOfferManagerActive = (offerManager != null);
			bool isSpecialOfferManagerDisablesCommonOne = (specialOfferManager != null && specialOfferManager.CommonOfferManagerDisableRequired);

			if (isSpecialOfferManagerDisablesCommonOne && isCommonOfferManagerActive)
			{
				offerManager.Deinit();
			}
			else if (!isSpecialOfferManagerDisablesCommonOne && !isCommonOfferManagerActive)
			{
				Assets.Modules.utils.singletone.ComponentProvider.RegisterComponent(typeof(OfferManager), new OfferManager());
			}
		}

		private void SendStartLobbyEvent()
		{
			GameEventManager gem = (GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs args = new GameEventsArgs(null);
			args.SetArg("Type", "SceneInitializedEvent");
			args.SetArg("arg1", "Lobby");
			gem.Notify("SceneInitializedEvent", args);
		}

		private void SendAssetBundleVariantEvent()
		{
			GameEventManager gem = (GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs args = new GameEventsArgs(null);
			args.SetArg("Type", "SceneInitializedEvent");
			// Same event type as SendStartLobbyEvent, but sent under the Lobby.AssetBundleVariant
			// id and carrying the active asset bundle variant.
			args.SetArg("BundleType", Assets.Modules.utils.singletone.Singleton<AssetBundles.CommonAssetBundleManager>.Instance.ActiveVariant);
			gem.Notify(gem.RegisterGameEvent("Lobby.AssetBundleVariant"), args);
		}

		private void SendFakeQuestState()
		{
			var gameEventsArgs = new GameEventsArgs(null);
			gameEventsArgs.SetArg("Type", "QuestStateEvent");

			var dem = Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(DialogueEventManagerListener)) as IGameEventObserver;

			dem.OnNext("QuestStateEvent", gameEventsArgs);
		}
	}
}
