/*
 * Runs a weekly cocktail event whose window opens at Saturday 00:00:00 and ends on Monday at
 * 23:59:59. It tracks how many levels the player has gained since activation and exposes this
 * state to the scenario, blender and icon scripts. InitializeEvent runs on the first active-scene
 * change after Start and sets eventEnd, either from the stored end date or by computing a new
 * window. Every per-event pref key contains eventEnd's short date, so the pref accessors and
 * progress depend on that step having run, and DisplayRemainingTime needs the timer it creates.
 * Timers raise eventStartPossible when the window opens and eventFinishPossible when it closes.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using Assets.modules.utils.timer;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager;
using GEM;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Scripts;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

public class CocktailEventController : MonoBehaviour
{
	public const int LEVELS_IN_EVENT = 12;
	/// <summary>
	/// A per-event pref key is this prefix, then the end date's short date string, then one of the
	/// suffixes below, so each week's event keeps separate state.
	/// </summary>
	private const string EVENT_PREFIX = "CocktailEventPref_";
	private const string ACTIVATED = "_Activated";
	private const string STARTLEVEL = "_LevelBefore";
	private const string LAST_CELEBRATED_PROGRESS = "_RewardedProgress";
	private const string CURRENT_ACTIVE_EVENT = "CurrentActiveEvent";
	/// <summary>
	/// Values stored under ACTIVATED: 0 while the event runs, 1 after a win and -1 after a loss.
	/// </summary>
	private const string WIN_ACTIVATED = "1";
	private const string LOSE_ACTIVATED = "-1";
	private const string DEFAULT_ACTIVATED = "0";

	private string startEventPopup = "EventStartPopup/EventStartPopup";

	private NotMonoBehaviourTimer timer;
	private NotMonoBehaviourTimer startTimer;

	private int levelShowFrom = 60;
	private String questShowFrom = "call_builder";

	private DateTime eventEnd;
	private DateTime eventStart;

	private QuestController questController;

	private const float DAY = 86400;
	private const float HOUR = 3600;
	private const float MINUTE = 60;

	public event Action eventActivated;
	public event Action eventDisactivated;
	public event Action eventStartPossible;
	public event Action eventFinishPossible;

	public bool IsEventActive
	{
		get
		{
			string active = GetEventPref(ACTIVATED);

			// Only 0 counts as running; a won, lost or unset value reads as inactive.
			return !string.IsNullOrEmpty(active) && active == DEFAULT_ACTIVATED;
		}
	}

	public bool isActivated
	{
		get
		{
			// True in any stored state, running or ended, for the current end date.
			return HasEventPrefs(ACTIVATED);
		}
	}

	public bool isEnded
	{
		get
		{
			string ended = GetEventPref(ACTIVATED);
			return ended == WIN_ACTIVATED || ended == LOSE_ACTIVATED;
		}
	}

	private string lastWonLevel
    {
        get
		{
			AbstractGEManager ge = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            
			QUAVATRAUserDataManger dataManager = (QUAVATRAUserDataManger) ge.getUserDataManager();

			// Falls back to the profile's maximal won level when user data is missing, not yet
			// loaded, or has no level.
			if (dataManager == null || !dataManager.IsLoaded)
				return Singleton<UserProfileController>.Instance.UserProfile.MaximalWonLevel.ToString();
			
			LvlModel lvl = dataManager.GetLastAvailableNotBonusLvl(null, -1);

			if (lvl == null)
				return Singleton<UserProfileController>.Instance.UserProfile.MaximalWonLevel.ToString();
			
            return (lvl.calcLvlNumber()).ToString();
        }
    }

	/// <summary>
	/// Looks the product up by name and falls back to a legacy product, then applies its
	/// modifications to user data. It then raises the named game event, with the product's model
	/// name stored under the key productName.
	/// </summary>
	public void GiveReward(string productName, string eventName)
	{
		AbstractGEManager ge = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
		CommonGEModelManager gemm = (CommonGEModelManager)ge.getModelManager();
		ProductModel productModel = null;

		productModel = gemm.getModelByName(typeof(ProductModel), productName) as ProductModel;

		// try to create legacy product
		if (productModel == null)
		{
			productModel = NewAwardPopup.TryCreateLegacyProduct(productName);
		}

		if (productModel == null)
		{
			DebugConsole.Log("Couldnt find product for :: " + productName);
			return;
		}
		ge.getUserDataManager().applayUDModifications(productModel.ApplicableModifications);

		var gameEventManager = ComponentProvider.GetProviderComponent(typeof(UnityUtils.GameEventModule.GameEventManager))
			as UnityUtils.GameEventModule.GameEventManager;

		var eventArgs = new UnityUtils.GameEventModule.GameEventsArgs();
		eventArgs.SetArg(productName, productModel.name);
		eventArgs.SetArg("popupOpenID", Singleton<PopupManager>.Instance.ActivePopupOpenTime);
		gameEventManager.Notify(gameEventManager.RegisterGameEvent(eventName), eventArgs);
	}

	public void DisplayRemainingTime(UILabel day, UILabel hour,
		UILocalize dayLocalization = null, UILocalize hourLocalization = null)
	{
		if (day == null || hour == null) return;

		string dayName = "days_icon";
		string hourName = "hours_icon";
		// Shows two units: days and hours, else hours and minutes, else minutes and seconds,
		// flooring the larger unit and ceiling the remainder. For 90000 s this gives 1 and 1, and
		// for 5000 s it gives 1 hour and ceil(1400/60) = 24 minutes.
		int d = Mathf.FloorToInt(timer.TimeToStop / DAY);

		if (d > 0)
		{
			day.text = d.ToString();
			hour.text = Mathf.CeilToInt((timer.TimeToStop - (d * DAY)) / HOUR).ToString();
		}
		else if ((d = Mathf.FloorToInt(timer.TimeToStop / HOUR)) > 0)
		{
			day.text = d.ToString();
			hour.text = Mathf.CeilToInt((timer.TimeToStop - (d * HOUR)) / MINUTE).ToString();
			dayName = "hours_icon";
			hourName = "minutes_icon";
		} else
		{
			d = Mathf.FloorToInt(timer.TimeToStop/MINUTE);
			day.text = d.ToString();
			hour.text = Mathf.CeilToInt(timer.TimeToStop - (d * MINUTE)).ToString();
			dayName = "minutes_icon";
			hourName = "seconds_icon";
		}


		if (dayLocalization != null)
		{
			// The localize keys switch the unit captions to match whichever pair was chosen.
			dayLocalization.key = dayName;
			dayLocalization.OnLocalize();
		}

		if (hourLocalization != null)
		{
			hourLocalization.key = hourName;
            hourLocalization.OnLocalize();
        }
	}

	public int GetProgress()
	{
		AbstractGEManager ge =
			(AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
		QUAVATRAUserDataManger dataManager = (QUAVATRAUserDataManger)ge.getUserDataManager();
		LvlModel lvl = dataManager.GetLastAvailableNotBonusLvl(null, -1);

		if (lvl == null) return 0;
		int levelBeforeEvent;
		if (!int.TryParse(GetEventPref(STARTLEVEL), out levelBeforeEvent))
		{
			levelBeforeEvent = 0;
		}

		// Levels gained since activation: current level 64 with 60 stored at activation gives 4.
		// An unparseable stored value counts as 0, so the raw level number is returned.
		int progress = lvl.calcLvlNumber() - levelBeforeEvent;
		return progress;
	}

	public bool CheckEventConditions()
	{
		if (Singleton<UserProfileController>.Instance.UserProfile.MaximalWonLevel < this.levelShowFrom)
		{
			return false;
		}
		
		if (questController.GetQuestState(this.questShowFrom) < PixelCrushers.DialogueSystem.QuestState.CanBeDone)
		{
			return false;
		}

		DateTime now = DateTime.Now;
		DayOfWeek nowDay = now.DayOfWeek;
		// The event may only begin on Saturday, Sunday or Monday, by local time.
		if(!(nowDay == DayOfWeek.Sunday || nowDay == DayOfWeek.Monday || nowDay == DayOfWeek.Saturday))
		{
			return false;
		}

		return true;
	}

	public bool CheckStartEventCondition()
	{
		// Requires more than 12 playable levels left. With 200 available, 180 known and 170 won,
		// the check is 180 - 170 = 10, so it returns false.
		if (Math.Min (Singleton<UserProfileController>.Instance.UserProfile.FocusGroup.levelsAvailable, CustomBuildSettings.Instance.maximalKnownLevel)
			- Singleton<UserProfileController>.Instance.UserProfile.MaximalWonLevel > LEVELS_IN_EVENT)
		{
			return true;
		}

		return false;
	}

	public void ActivateEvent()
	{
		// The end date is written under a global key so RelaunchTimer can find this event after a
		// restart. The start level saved here is the base that GetProgress subtracts from.
		UserDataBinder.Instance.SavePrefsModifications(CURRENT_ACTIVE_EVENT, eventEnd.ToShortDateString());
		SaveEventPref(ACTIVATED, "0");
		SaveEventPref(STARTLEVEL, lastWonLevel);

		if (eventActivated != null) eventActivated();
	}

	public void DisactivateEvent()
	{
		// Clears only the global pointer; the per-event prefs remain and are still read while
		// eventEnd is unchanged.
		UserDataBinder.Instance.SavePrefsModifications(CURRENT_ACTIVE_EVENT, string.Empty);

		if (eventDisactivated != null) eventDisactivated();
	}

	public void Win()
	{
		// The result is saved under the current end date before CalculateEventEnd moves eventEnd
		// to the next window.
		SaveEventPref(ACTIVATED, WIN_ACTIVATED);
		CalculateEventEnd();
	}

	public void Lose()
	{
		SaveEventPref(ACTIVATED, LOSE_ACTIVATED);
		CalculateEventEnd();
	}

	public void TrackRewardCelebration(int progress)
	{
		SaveEventPref(LAST_CELEBRATED_PROGRESS, progress.ToString());
	}

	public bool NeedCelebration(int progress)
	{
		int lastProgress;
		if (!int.TryParse(GetEventPref(LAST_CELEBRATED_PROGRESS), out lastProgress))
		{
			return true;
		}

		// A missing stored value makes this return true before this line; otherwise it returns
		// true only for progress above the last celebrated value.
		return lastProgress < progress;
	}

	public bool CheckIfCurrentEventExpired()
	{
		TimeSpan timeToEnd = eventEnd - DateTime.Now;
		return timeToEnd.TotalSeconds < 0;
	}

	private void SaveEventPref(string key, string value)
	{
		UserDataBinder.Instance.SavePrefsModifications(EVENT_PREFIX + eventEnd.ToShortDateString() + key, value);
	}

	private string GetEventPref(string key)
	{
		return UserDataBinder.Instance.GetString(EVENT_PREFIX + eventEnd.ToShortDateString() + key);
	}

	private bool HasEventPrefs(string key)
	{
		return UserDataBinder.Instance.HasKey(EVENT_PREFIX + eventEnd.ToShortDateString() + key);
	}

	private void Start()
	{
		// Initialization waits for the next active-scene change and unsubscribes on first use, so
		// it runs once.
		SceneManager.activeSceneChanged += InitializeEvent;
	}

	private void InitializeEvent(Scene arg0, Scene arg1)
	{
		SceneManager.activeSceneChanged -= InitializeEvent;
		string eventEndDate = UserDataBinder.Instance.GetString(CURRENT_ACTIVE_EVENT);
		// questController is set only here, so CheckEventConditions depends on this having run.
		this.questController = ComponentProvider.GetProviderComponent(typeof(QuestController)) as QuestController;
		if (string.IsNullOrEmpty(eventEndDate))
		{
			CalculateEventEnd();
		} else
		{
			RelaunchTimer(eventEndDate);
		}



	}

	private void RelaunchTimer(string eventEndString)
	{
		// Parses the stored short date with the current culture and moves it to the last second of
		// that day.
		eventEnd = DateTime.Parse(eventEndString);
		eventEnd = new DateTime(eventEnd.Year, eventEnd.Month, eventEnd.Day, 23, 59, 59);
		// An expired event is closed and a new window is computed. Otherwise only the end timer is
		// started, counting the remaining seconds.
		if (CheckIfCurrentEventExpired())
		{
			DisactivateEvent();
			CalculateEventEnd();
		} else
		{
			TimeSpan timeToEnd = eventEnd - DateTime.Now;

			timer = new NotMonoBehaviourTimer();
			timer.BeginCount((float)timeToEnd.TotalSeconds);
			timer.TimeOutEvent += EndTimerTimeOutEvent;
		}
	}

	private void CalculateEventEnd()
	{
		DateTime now = DateTime.Now;
		// Days until the next Monday, which is zero on Monday itself: Thursday gives (1 - 4 + 7) %
		// 7 = 4, and Sunday gives 1.
		int daysUntilEnd = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
		eventEnd = now.AddDays(daysUntilEnd);
		eventEnd = new DateTime(eventEnd.Year, eventEnd.Month, eventEnd.Day, 23, 59, 59);
		// Monday 23:59:59 minus two days and 23:59:59 is Saturday 00:00:00, so timeToStart is
		// negative once that moment has passed.
		eventStart = eventEnd.AddDays(-2).AddHours(-23).AddMinutes(-59).AddSeconds(-59);

		TimeSpan timeToStart = eventStart - now;

		TimeSpan timeToEnd = eventEnd - now;

		// The end timer supplies DisplayRemainingTime and raises eventFinishPossible; the start
		// timer raises eventStartPossible.
		timer = new NotMonoBehaviourTimer();
		timer.BeginCount((float)timeToEnd.TotalSeconds);
		timer.TimeOutEvent += EndTimerTimeOutEvent;

		startTimer = new NotMonoBehaviourTimer();
		startTimer.BeginCount((float)timeToStart.TotalSeconds);
		startTimer.TimeOutEvent += StartTimerTimeoutEvent;
	}

	private void EndTimerTimeOutEvent(ITimer obj)
	{
		if (eventFinishPossible != null) eventFinishPossible();
	}

	private void StartTimerTimeoutEvent(ITimer obj)
	{
		if (eventStartPossible != null) eventStartPossible();
	}
}
