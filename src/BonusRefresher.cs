/*
 * Empties the collectableLife resource once a day, at a fixed local hour. A timer is armed when
 * the lobby scene loads, stopped when the application pauses and re-armed on resume. Each time it
 * counts the seconds left until the refresh hour that follows the last saved refresh. On timeout
 * the resource is depleted, RefreshEvent is raised, the current Unix time is saved under
 * LAST_REFRESH_TIMESTAMP_KEY, and the timer is re-armed from that new timestamp.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.utils;
using Assets.modules.utils.timer;
using GameSettingsModule;
using SceneLoader;
using System;
using UnityEngine;
public class BonusRefresher
{
    public readonly int refreshHour;
    public readonly ITimer timer;
    public event Action RefreshEvent;

    public const string LAST_REFRESH_TIMESTAMP_KEY = "lastBonusRefreshTimeStamp";

    public BonusRefresher(int refreshHour)
    {
        this.refreshHour = refreshHour;

        this.timer = new NotMonoBehaviourTimer();
        this.timer.TimeOutEvent += OnTimeOut;

        AppStateListener appStateListener = ComponentProvider.GetProviderComponent(typeof(AppStateListener)) as AppStateListener;
        appStateListener.onApplicationPauseEvent += OnPause;

        SceneLoaderManager.SceneLoaded += OnSceneLoaded;
    }

    public int LastRefreshTimeStamp
    {
        // Falls back to 0 when UserDataBinder has no instance, or no value is saved under the key.
        get => UserDataBinder.Instance != null ? UserDataBinder.Instance.GetInt(LAST_REFRESH_TIMESTAMP_KEY, 0) : 0;
    }

    public DateTime LastRefreshDateTime
    {
        get => TimeUtils.UnixTimeStamp2DateTime(this.LastRefreshTimeStamp).ToLocalTime();
    }

    public DateTime NextRefreshDateTime
    {
        get
        {
            DateTime lastRefresh = this.LastRefreshDateTime;

            DateTime dt = lastRefresh;

            // The refresh falls at refreshHour on the day of the last refresh, or on the next day
            // if that refresh happened at or after that hour. With refreshHour 10, a refresh at
            // 14:30 gives 10:00 the next day, and one at 08:00 gives 10:00 the same day.
            if (lastRefresh.Hour >= refreshHour)
            {
                dt = dt.AddDays(1);
            }

            return new DateTime(dt.Year, dt.Month, dt.Day, refreshHour, 0, 0, DateTimeKind.Local);
        }
    }

    public int SecondsTillNextRefresh
    {
        get
        {
            DateTime now = DateTime.Now;
            DateTime nextRefresh = this.NextRefreshDateTime;

            // Rounded up, so 90.2 seconds left becomes 91. The result is negative when the
            // computed refresh moment is already past.
            return Convert.ToInt32(Math.Ceiling((nextRefresh - now).TotalSeconds));
        }
    }

    SceneLoaderManager SceneLoaderManager
    {
        get => ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
    }

    AbstractGEManager GEManager
    {
        get => ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
    }

    AbstractGEModelManager ModelManager
    {
        get
        {
            AbstractGEManager ge = this.GEManager;

            return ge != null ? ge.getModelManager() : null;
        }
    }

    AbstractGEUserDataManager UDManager
    {
        get
        {
            AbstractGEManager ge = this.GEManager;

            return ge != null ? ge.getUserDataManager() : null;
        }
    }

    void StartTimer()
    {
        this.timer.BeginCount(this.SecondsTillNextRefresh);
    }

    void StopTimer()
    {
        this.timer.EndCount();
    }

    void OnSceneLoaded()
    {
        SceneLoaderManager loaderManager = SceneLoaderManager;
        SceneGameSettings settings = SceneGameSettings.Instance;

        if (loaderManager == null || settings == null)
        {
            return;
        }

        // The timer is started only when the loaded scene is the lobby.
        if (loaderManager.CurrentSceneName != settings[GameScenes.Lobby])
        {
            return;
        }

        this.StartTimer();
    }

    void OnTimeOut(ITimer timer)
    {
        this.ResetCollectableLifes();

        if (this.RefreshEvent != null)
        {
            this.RefreshEvent();
        }

        // The new timestamp must be saved before StartTimer, which reads it. Restarting first
        // would compute the same already-passed refresh moment again.
        this.SaveLastRefreshTime();

        this.StartTimer();

    }

    void OnPause(bool isPause)
    {
        if (isPause)
        {
            this.StopTimer();

            return;
        }

        // On resume the countdown is recomputed from the wall clock, so time spent paused is taken
        // into account.
        this.StartTimer();
    }

    void ResetCollectableLifes()
    {
        AbstractGEModelManager modelManager = this.ModelManager;
        AbstractGEUserDataManager usrManager = this.UDManager;

        if (modelManager == null || usrManager == null)
        {
            return;
        }

        var collectableLifesModel = modelManager.getModelByName(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel), "collectableLife") as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;

        ResourceUserData resourceUsrData = collectableLifesModel.ResourceUserData;

        if (resourceUsrData.Value == 0)
        {
            return;
        }

        // Applies one modification of minus the current count, bringing collectableLife to zero.
        // The check above skips this when the count is already zero.
        usrManager.applayUDModifications(resourceUsrData.CreateDepletingModification(), true, false, false);
    }

    void SaveLastRefreshTime()
    {
        UserDataBinder.Instance.SavePrefsModifications(BonusRefresher.LAST_REFRESH_TIMESTAMP_KEY, TimeUtils.GetUnixTimeStamp().ToString());
    }
}
