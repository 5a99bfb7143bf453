using System;
using System.Collections;
using System.Globalization;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using UnityUtils.GameEventModule;

/// <summary>
/// The win-streak event. While the event of the calendar runs, every won level raises the streak
/// by one up to MaxWonLevelsWithoutLose, and a lost or left level drops it to zero. The streak is
/// kept in the synced prefs. The calendar (StreakEventCalendar) is JSON:
/// {"start": "2018-12-23 00:00", "end": "2019-01-09 00:00", "maxWonLevelsWithoutLose": 5, "chests": false},
/// local times; without a calendar there is no event.
/// </summary>
public class StreakEventController : IGameEventObserver
{
    private const string PROGRESS_PREF = "StreakEventPref_Progress";

    private readonly StreakEventCalendar calendar = new StreakEventCalendar();
    private string readCalendarText;
    private DateTime startOfEventDateTime;
    private DateTime endOfEventDateTime;
    private int maxWonLevelsWithoutLose;

    /// <summary>
    /// The event shows its rewards as chests instead of the streak boxes.
    /// </summary>
    public bool chests;

    /// <summary>
    /// The streak when the current level started: what a loss of this level takes away.
    /// </summary>
    public int tempProgress;

    public StreakEventController()
    {
        calendar.LoadStreakEventCalendarFromServer();
        CoroutineRunner.ImmortalInstance.StartCoroutine(Init());
    }

    public bool IsInited { get; private set; }

    /// <summary>
    /// Set by a won level that raised the streak, cleared when the next level starts.
    /// </summary>
    public bool ShowBonusPopup { get; private set; }

    public DateTime EndOfNYEventDateTime
    {
        get
        {
            ReadCalendar();
            return endOfEventDateTime;
        }
    }

    public int MaxWonLevelsWithoutLose
    {
        get
        {
            ReadCalendar();
            return maxWonLevelsWithoutLose;
        }
    }

    public bool IsEventActive
    {
        get
        {
            if (!IsInited)
                return false;
            ReadCalendar();
            DateTime now = DateTime.Now;
            return maxWonLevelsWithoutLose > 0 && now >= startOfEventDateTime && now < endOfEventDateTime;
        }
    }

    /// <summary>
    /// Levels won in a row in this event; 0 outside the event.
    /// </summary>
    public int GetProgress()
    {
        if (!IsEventActive)
            return 0;
        return Math.Min(Math.Max(UserDataBinder.Instance.GetInt(PROGRESS_PREF, 0), 0), maxWonLevelsWithoutLose);
    }

    private IEnumerator Init()
    {
        while (UserDataBinder.Instance == null || !UserDataBinder.Instance.IsInited)
        {
            yield return null;
        }

        GameEventManager eventManager = null;
        while (eventManager == null)
        {
            eventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            if (eventManager == null)
                yield return null;
        }
        eventManager.Subscribe(this, "StartScenario.startLvl");
        eventManager.Subscribe(this, "WinScenario.win");
        eventManager.Subscribe(this, "LoseScenario.lose");
        eventManager.Subscribe(this, "LoseScenario.prematureExit");

        IsInited = true;
    }

    /// <summary>
    /// The calendar text changes when a newer download is saved, so it is parsed again whenever it
    /// differs from the one read last. A calendar that does not parse means no event.
    /// </summary>
    private void ReadCalendar()
    {
        if (UserDataBinder.Instance == null || !UserDataBinder.Instance.IsInited)
            return;

        string text = calendar.GetCalendar();
        if (text == readCalendarText)
            return;
        readCalendarText = text;

        maxWonLevelsWithoutLose = 0;
        chests = false;
        if (string.IsNullOrEmpty(text))
            return;
        try
        {
            JSONNode json = JSON.Parse(text);
            startOfEventDateTime = DateTime.Parse((string)json["start"], CultureInfo.InvariantCulture);
            endOfEventDateTime = DateTime.Parse((string)json["end"], CultureInfo.InvariantCulture);
            maxWonLevelsWithoutLose = json["maxWonLevelsWithoutLose"].AsInt;
            chests = json["chests"].AsBool;
        }
        catch (Exception e)
        {
            maxWonLevelsWithoutLose = 0;
            DebugConsole.Log("StreakEvent: bad calendar: " + e.Message);
        }
    }

    private void SaveProgress(int progress)
    {
        UserDataBinder.Instance.SavePrefsModifications(PROGRESS_PREF, progress.ToString());
    }

    #region IGameEventObserver

    public void OnNext(string eventId, GameEventsArgs gameEventArgs)
    {
        if (!IsEventActive)
            return;

        switch (eventId)
        {
            case "StartScenario.startLvl":
                ShowBonusPopup = false;
                tempProgress = GetProgress();
                break;
            case "WinScenario.win":
                int progress = GetProgress();
                if (progress < maxWonLevelsWithoutLose)
                {
                    SaveProgress(progress + 1);
                    ShowBonusPopup = true;
                }
                tempProgress = 0;
                break;
            case "LoseScenario.lose":
            case "LoseScenario.prematureExit":
                SaveProgress(0);
                tempProgress = 0;
                break;
        }
    }

    public void OnCompleted(string eventId)
    {
    }

    public void OnError(GameEventsArgs gameEventArgs)
    {
    }

    #endregion
}
