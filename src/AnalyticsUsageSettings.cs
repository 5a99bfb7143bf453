/*
 * Serializable flag sets, each a group of on/off switches: which ad placements are enabled, which
 * app lifecycle events are tracked, and which analytics back ends are used.
 */
using System;

[Serializable]
public class AdvertisementEvents
{
    public bool EnterGame;
    public bool LevelFailed;
    public bool NoLifesOrFuel;
}

[Serializable]
public class AnalyticsAppEventsSettings 
{
    public bool TrackApplicationStart;
    public bool TrackApplicationGoesBackground;
    public bool TrackApplicationBackFromBackground;
}

[Serializable]
public class AnalyticsUsageSettings
{
    public bool UseGoogleAnalytics;
    public bool UseUnityAnalytics;
    public bool UseAppsFlyer;
    public bool DevToDevAnalytics;
    public bool ServerApiAnalytics;
    public bool GameAnalytics;
}
