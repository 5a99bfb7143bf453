/*
 * Fans analytics calls out to a set of trackers chosen in the inspector. Start initializes each
 * usable tracker, keyed by its TypeAnalytics, then tracks app start, and only then reports
 * Initialized. Events go to every initialized tracker or only to the listed ones. Pause and resume
 * send suspend and back-from-suspend events when app-start tracking ran and the settings allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.scripts.Controllers;
using UniversalAnalytics;
using UnityEngine;

/// <summary>
/// Enum for concrete analytics
/// </summary>
public enum Analytics
{
    AppMetrika,
    Flurry,
    GameAnalytics,
    Google,
    Unknown,
    DevToDev,
    FirebaseSDK,
	UnityAnalytics,
    CloudLogger,
    ServerApiV2,
    Facebook,
}

/// <summary>
/// Provides designation of treated currency
/// </summary>
public enum Currency
{
    RealCash,
    IngameCash
}

/// <summary>
/// Main interface of all Analytics objects
/// </summary>
public interface IUniversalAnalytics
{
    bool Initialized { get; }

    /// <summary>
    /// Returns null for a type that was not initialized.
    /// </summary>
    UniversalAnalytics.BaseAnalyticsTracker GetTracker(Analytics analytics);

    void TrackEvent(string eventName, Dictionary<string, string> paramValues = null, int optionalValue = 0);

    void TrackEvent(string eventName, Dictionary<string, string> paramValues, List<Analytics> analyticsList,
        int optionalValue = 0);

    void TrackEvent(string eventName, Dictionary<string, string> paramValues = null, Analytics analytic = Analytics.Unknown,
	    int optionalValue = 0);

    void TrackPurchase(string purchaseName, Currency currency, int price);

    void TrackPurchase(Dictionary<string, string> parameters);
}

public class UniversalAnalyticsModule : MonoBehaviour, IUniversalAnalytics
{
    [SerializeField]
    protected BaseAnalyticsTracker[] UsedAnalytics;
    [SerializeField]
    protected AnalyticsAppEventsSettings AppEventsSettings;

    private bool initialized;
    /// <summary>
    /// Set only by TrackAppStart when start tracking is enabled, so with it disabled no pause or
    /// resume events are ever sent.
    /// </summary>
    private bool started;
    /// <summary>
    /// Holds only the trackers that passed InitializeAnalytics; every send path looks trackers up
    /// here.
    /// </summary>
    private Dictionary<Analytics, BaseAnalyticsTracker> _initializedAnalytics = new Dictionary<Analytics, BaseAnalyticsTracker>();
    /// <summary>
    /// Shared empty list that tells the list overload to use all initialized trackers.
    /// </summary>
    private List<Analytics> emptyAnalytics = new List<Analytics>();
    private List<string> AdvLocation = new List<string> { "Enter Game", "Level Failed", "No Fuel" };

    public bool Initialized
    {
        get { return initialized; }
    }

    private void Start()
    {
        // Trackers must be registered before TrackAppStart, or the start event would reach none.
        InitializeAnalytics();
        TrackAppStart();
        initialized = true;
    }

    private void OnApplicationPause(bool paused)
    {
        if (!started)
        {
            return;
        }
        if (paused)
        {
            if (!AppEventsSettings.TrackApplicationGoesBackground)
            {
                return;
            }
            Dictionary<string, string> suspendParams = new Dictionary<string, string>
            {
                { "Category", "Activity" },
                { "Action", "AppStarted" }
            };
            TrackEvent("App Suspend", suspendParams, emptyAnalytics, 0);
            // Also sent to all initialized trackers, with the same parameters as "App Suspend".
            TrackEvent("kf", suspendParams, 0);
        }
        else
        {
            if (!AppEventsSettings.TrackApplicationBackFromBackground)
            {
                return;
            }
            Dictionary<string, string> resumeParams = new Dictionary<string, string>
            {
                { "Category", "Activity" },
                { "Action", "AppStarted" }
            };
            // Checked first because indexing a missing tracker throws; the resume event goes only
            // to Google.
            if (_initializedAnalytics.ContainsKey(Analytics.Google))
            {
                TrackEvent("App Back from Suspend", resumeParams, Analytics.Google, 0);
            }
        }
    }

    public BaseAnalyticsTracker GetTracker(Analytics analytics)
    {
        BaseAnalyticsTracker tracker = null;
        _initializedAnalytics.TryGetValue(analytics, out tracker);
        return tracker;
    }

    public void TrackEvent(string eventName, Dictionary<string, string> paramValues, List<Analytics> analyticsList, int optionalValue)
    {
        try
        {
            // A null or empty list sends to every initialized tracker. Each one gets the same
            // dictionary instance, so keys added by one tracker (ServerApiV2AnalyticsTracker adds
            // several) are seen by the next.
            if (analyticsList == null || analyticsList.Count == 0)
            {
                foreach (Analytics analytics in _initializedAnalytics.Keys)
                {
                    _initializedAnalytics[analytics].Track(eventName, paramValues, optionalValue);
                }
            }
            else
            {
                foreach (Analytics analytics in analyticsList)
                {
                    // A listed type that was not initialized throws KeyNotFoundException here.
                    _initializedAnalytics[analytics].Track(eventName, paramValues, optionalValue);
                }
            }
        }
        catch (Exception e)
        {
            // One exception, from a lookup or a tracker, ends the loop, so later trackers miss
            // this event.
            Debug.LogException(e);
        }
    }

    public void TrackEvent(string eventName, Dictionary<string, string> paramValues, Analytics analytic, int optionalValue)
    {
        // With the interface default of Analytics.Unknown, this reaches a tracker only if one
        // reports Unknown as its type; otherwise the lookup fails and is logged.
        List<Analytics> analyticsList = new List<Analytics> { analytic };
        TrackEvent(eventName, paramValues, analyticsList, optionalValue);
    }

    public void TrackEvent(string eventName, Dictionary<string, string> paramValues, int optionalValue = 0)
    {
        TrackEvent(eventName, paramValues, emptyAnalytics, optionalValue);
    }

    public void TrackPurchase(string purchaseName, Currency currency, int price)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if (currency == Currency.RealCash)
        {
            parameters.Add("Currency", "Real Cash");
        }
        else
        {
            parameters.Add("Currency", "Ingame Cash");
        }
        parameters.Add("item", purchaseName);
        // The price travels as optionalValue, and the event goes to all trackers.
        TrackEvent("Purchase", parameters, emptyAnalytics, price);
    }

    public void TrackPurchase(Dictionary<string, string> parameters)
    {
        // There is no try/catch here, so a tracker's exception reaches the caller and skips the
        // remaining trackers.
        foreach (Analytics analytics in _initializedAnalytics.Keys)
        {
            _initializedAnalytics[analytics].TrackPurchase(parameters);
        }
    }

    private void InitializeAnalytics()
    {
        foreach (BaseAnalyticsTracker tracker in UsedAnalytics)
        {
            if (tracker == null)
            {
                continue;
            }
            // In gameroom builds only ServerApiV2AnalyticsTracker and FBAnalyticsTracker are kept.
            if (CustomBuildSettings.Instance.gameroom
                && (tracker as ServerApiV2AnalyticsTracker) == null
                && (tracker as FBAnalyticsTracker) == null)
            {
                continue;
            }
            tracker.Initialize();
            // Initialize runs first. A second tracker with the same TypeAnalytics makes Add throw,
            // which stops the loop and, uncaught in Start, leaves initialized false.
            _initializedAnalytics.Add(tracker.TypeAnalytics, tracker);
        }
    }

    private void TrackAppStart()
    {
        if (!AppEventsSettings.TrackApplicationStart)
        {
            return;
        }
        Dictionary<string, string> startParams = new Dictionary<string, string>
        {
            { "Category", "Activity" },
            { "Action", "AppStarted" }
        };
        TrackEvent("App Started", startParams, emptyAnalytics, 0);
        DebugConsole.Log("AppStarted sent");
        started = true;
    }
}
