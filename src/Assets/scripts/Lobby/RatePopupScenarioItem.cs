/*
 * Decides when to show the rating popup, based on counters kept in UserDataBinder and a
 * per-platform flag downloaded at Awake. Quest-state events raise a quest counter. CheckCondition
 * then combines that counter with a level-based threshold, a never-ask flag, a rated flag and a
 * star-based cooldown. Execute stamps the show time, resets the counter and opens the popup.
 */
using Assets.modules.utils.Json;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby
{
	public class RatePopupScenarioItem : AbstractScenarioItem, IGameEventObserver
	{
		/// <summary>
		/// PlayerPrefsInt - показывался ли попап с неправильно проставленными звёздами
		/// </summary>
		public const string RATED_PREFS_KEY = "RateButtonClicked";
		/// <summary>
		/// PlayerPrefsInt - последняя выставленная оценка звезд
		/// </summary>
		public const string LAST_RATED_STARS_PREFS_KEY = "RateLastStars";
		/// <summary>
		/// PlayerPrefsInt - последний показ попапа (для таймаута)
		/// </summary>
		public const string LAST_RATE_POPUPS_TIME_PREFS_KEY = "RateLastRatePopupShowTime";
		/// <summary>
		/// PlayerPrefsInt - количество сданных квестов с последнего показа
		/// </summary>
		public const string QUESTS_FROM_LAST_SHOW_PREFS_KEY = "RateQuestsPassedFromLastShow";
		/// <summary>
		/// PlayerPrefsInt - сколько раз попап показывался
		/// </summary>
		public const string SHOWED_COUNT_PREFS_KEY = "RateShoWCount";
		/// <summary>
		/// PlayerPrefsInt - никогда не спрашивать
		/// </summary>
		public const string NEVER_ASK_PREFS_KEY = "RateNeverAsk";

		/// <summary>
		/// Once the show count reaches this value, Execute passes true to the popup's
		/// ObjectiveInit.
		/// </summary>
		public const int SHOW_NEVER_ASK_FROM = 5;

		[SerializeField]
		private string PopupPath = "RatingCollection/RatingCollection";
		/// <summary>
		/// Per-platform remote flags; this stays null until the download and parse succeed, and
		/// CheckRemoteCondition treats null as disabled.
		/// </summary>
		private JSONClass cachedActivationJson;

		private AbstractGEManager gem
		{
			get
			{
				return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
			}
		}

		public void Awake()
		{
			GameEventManager gameEventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
			
			gameEventManager.Subscribe(this, "QuestStateEvent");
			StartCoroutine(LoadPermisionjsonCoroutine());
		}

		public override bool CheckCondition()
		{
			if (GetPrefsInt(NEVER_ASK_PREFS_KEY) > 0)
			{
				return false;
			}

			if (!CheckRemoteCondition())
			{
				return false;
			}

			if (GetPrefsInt(RATED_PREFS_KEY) > 0)
			{
				return false;
			}

			// An unset counter reads -1, which is below every delta, so the popup waits until
			// enough quest events or an Execute have written it.
			var questsPassedFromLastShow = GetPrefsInt(QUESTS_FROM_LAST_SHOW_PREFS_KEY);
			var showDelta = CalcShowDelta();
			if(questsPassedFromLastShow < showDelta)
			{
				return false;
			}

			// An unset timestamp reads -1, so dt is about the current Unix time and passes either
			// cooldown.
			var lastRateTS = GetPrefsInt(LAST_RATE_POPUPS_TIME_PREFS_KEY);
			var dt = TimeUtils.GetUnixTimeStamp() - lastRateTS;

			// A rating of 4 or more stars never shows again. No rating (default -1 or 0) waits 2
			// days, 172800 s, since the last show. 1 to 3 stars wait 7 days, 604800 s; e.g. 2
			// stars with dt 500000 s are still blocked.
			var stars = GetPrefsInt(LAST_RATED_STARS_PREFS_KEY);

			//60 * 60 * 24 * 7 = 604800 одна неделя
			//60 * 60 * 48 = 172800 двое суток 

			if (stars >= 4)
			{
				return false;
			}
			if (stars <= 0 && dt < 60 * 60 * 24 * 2)
			{
				return false;
			}
			if(stars > 0 && dt < 60 * 60 * 24 * 7)
			{
				return false;
			}

			return true;
		}

		public override void Execute()
		{
			// Records the show time and resets the quest counter, so the next show needs both a
			// fresh cooldown and a fresh run of quests.
			SetPrefsInt(LAST_RATE_POPUPS_TIME_PREFS_KEY, TimeUtils.GetUnixTimeStamp());
			SetPrefsInt(QUESTS_FROM_LAST_SHOW_PREFS_KEY, 0);

			// The count defaults to 0 here, so the first show stores 1, and the fifth passes true
			// to ObjectiveInit.
			var newShowed = GetPrefsInt(SHOWED_COUNT_PREFS_KEY, 0) + 1;
			SetPrefsInt(SHOWED_COUNT_PREFS_KEY, newShowed);
			Singleton<PopupManager>.Instance.OpenPopup(this.PopupPath, (Popup p) =>
			{
				p.ObjectiveInit(new object[] { newShowed >= SHOW_NEVER_ASK_FROM});
			});
		}

		public void OnCompleted(string eventId)
		{
		}

		public void OnError(GameEventsArgs gameEventArgs)
		{
		}

		/// <summary>
		/// Counts QuestStateEvents whose questState is Abandoned toward the threshold; an unset
		/// counter goes from -1 to 0 on the first such event.
		/// </summary>
		public void OnNext(string eventId, GameEventsArgs gameEventArgs)
		{
			QuestState questState = (QuestState)gameEventArgs.GetArg("questState");

			if (questState == QuestState.Abandoned)
			{
				var bindedValue = UserDataBinder.Instance.GetInt(QUESTS_FROM_LAST_SHOW_PREFS_KEY, -1);
				bindedValue++;
				UserDataBinder.Instance.SetInt(QUESTS_FROM_LAST_SHOW_PREFS_KEY, bindedValue);
			}
		}


		/// <summary>
		/// Downloads ratingConfig.txt from the asset server. An HTTP status of 400 or more, a
		/// transport error, or a parse or cast exception leaves cachedActivationJson null.
		/// </summary>
		private IEnumerator LoadPermisionjsonCoroutine()
		{
			var url = CustomBuildSettings.Instance.assetServerUrl + "/ratingConfig.txt";
			UnityWebRequest www = new UnityWebRequest(url);
			www.downloadHandler = new DownloadHandlerBuffer();

			yield return www.Send();

			if (www.responseCode >= 400 || !string.IsNullOrEmpty(www.error))
			{
				yield break;
			}

			var activationText = www.downloadHandler.text;

			try
			{
				cachedActivationJson = (JSONClass)JSON.Parse(activationText);
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		private void OnDestroy()
		{
			GameEventManager eventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
			eventManager.Unsubscribe(this, "QuestStateEvent");
		}

		/// <summary>
		/// 1) до 90 уровня до 9 квестов
		/// 2) от 90 до 165 уровня до 6 квестов
		/// 3) от 165 до 220  уровня до 4 квестов
		/// 4) после 220 уровня до 6 квестов
		/// </summary>
		private int CalcShowDelta()
		{
			var userDataManager = this.gem.getUserDataManager() as BaseGEUserDataManger;
			int lvl = userDataManager.GetUserLevel();
			if (lvl < 90)
			{
				return 9;
			} else if (lvl < 165)
			{
				return 6;
			} else if (lvl < 220)
			{
				return 4;
			}
			return 6;
		}

		/// <summary>
		/// Обёртка UserDataBinder GetInt с дефолтным значением -1
		/// </summary>
		private int GetPrefsInt(string key, int defaultValue = -1)
		{
			var result = UserDataBinder.Instance.GetInt(key, defaultValue);

			return result;
		}

		private void SetPrefsInt(string key, int value)
		{
			UserDataBinder.Instance.SetInt(key, value);
		}

		private bool CheckRemoteCondition()
		{
			// The RuntimePlatform enum name, such as "Android", is the key; a missing key or a
			// false value disables the popup on that platform.
			var platform = Enum.GetName(typeof(RuntimePlatform), Application.platform);

			if (cachedActivationJson == null || !cachedActivationJson.ContainsKey(platform) || !cachedActivationJson[platform].AsBool)
			{
				return false;
			}

			return true;
		}
	}
}
