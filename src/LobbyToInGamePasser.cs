/*
 * Singleton component that survives scene loads and carries state between the lobby and a level.
 * It holds the target level and selector, the levels completed in one selector visit, the last run
 * level, boosts, bot and event flags, and the last in-game result read through a
 * LobbyToInGamePasserEventListener. getInstance creates it on its own GameObject the first time;
 * Start then creates the listener. Reset clears the per-run targets, the cache and the popup flag.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Scripts.Lobby;
using JetBrains.Annotations;
using UnityEngine;
using UnityUtils.GameEventModule;

public class LobbyToInGamePasser : MonoBehaviour
{     
    private static LobbyToInGamePasser self;

    public enum LobbyEventType
    {
        None,
        Cocktail
    }

    private LobbyToInGamePasserEventListener eventListener;
    private List<LvlModel> cachedCompletedLvls = new List<LvlModel>();

    public int AmuletResourceOfferPopupNum = -1; //Флаг для выбора попапа с амулетом круроуна на уровне.

    public LvlModel LastFirstCompletedLevel { get; set; }
    public LvlModel Targetlvl { get; set; }
    public InGameSelectorModel TargetSelector { get; set; }

    /// <summary>
    /// Уровни, которые были завершены в одном заходе в lvlSelector.
    /// </summary>
    public List<LvlModel> CachedCompletedLvls
    {
        get { return cachedCompletedLvls; }
        // The setter swaps the list object. Reset clears whichever list is current in place, so a
        // list passed in here is emptied too.
        set { cachedCompletedLvls = value; }
    }
    public LvlModel LastRunnedLvl { get; set; }
    public bool IsEditor { get; set; }
    public bool IsTest { get; set; }
    public LobbyEventType CurrentEvent { get; set; }
    public IEnumerable<string> StartBoostUsage { get; set; }
    public bool FromLobby { get; set; }
    public LvlModel TargetPopupLvlModel { get; set; }
    public bool IsRunBot { get; set; }
    public float StartingKarma { get; set; }
    
    public GameEventsArgs LastInGameResultEventArgs
    {
        // Null until Start has created the listener.
        get { return eventListener == null ? null : eventListener.LastInGameResultEventArgs; }
    }
    
    [CanBeNull]
    public List<UDModification> LastAppliedLevelStartModifications { get; set; }
    
    [CanBeNull]
    public List<UDModification> LastAppliedLevelWinModifications { get; set; }
    public BotRunningState BotState { get; set; }

    /// <summary>
    /// Singleton getter
    /// </summary>
    /// <returns></returns>
    public static LobbyToInGamePasser getInstance()
    {
        if (self == null)
        {
            // DontDestroyOnLoad keeps this GameObject, and so the instance, alive across scene
            // loads.
            GameObject controllerGo = new GameObject("LobbyToInGamePasser");
            DontDestroyOnLoad(controllerGo);
            self = controllerGo.AddComponent<LobbyToInGamePasser>();
            self.IsTest = false;
        }
        return self;
    }

    public void Reset()
    {
        Targetlvl = null;
        TargetSelector = null;
        cachedCompletedLvls.Clear();
        // Before Start has created the event listener there is no cache to clear.
        if (eventListener != null)
        {
            eventListener.ResetCache();
        }
        AmuletResourceOfferPopupNum = -1;
    }
    
    private void Start()
    {
        // Any instance not created by getInstance throws here, including one placed in a scene
        // before getInstance runs. The component is therefore only to be obtained through
        // getInstance.
        if (self != this)
        {
            throw new Exception("self != this");
        }
        else
        {
            eventListener = new LobbyToInGamePasserEventListener();
        }
    }
}
