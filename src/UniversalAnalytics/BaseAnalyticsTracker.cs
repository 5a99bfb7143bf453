/*
 * Base for analytics back ends: each subclass names its service, initializes it, and turns game
 * events and purchases into its own calls. The protected helpers decode the lvlTitle and
 * isMainSeason parameters of the WinScenario.win event. They also read the install date from the
 * user profile, returning false or 0 until the profile controller is initialized and its model is
 * loaded.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace UniversalAnalytics
{
    public abstract class BaseAnalyticsTracker : MonoBehaviour
    {
        public abstract Analytics TypeAnalytics { get; }
        public abstract void Initialize();
        public abstract void Track(string eventName, Dictionary<string, string> paramObjects, int optionalValue = 0);
        public abstract void TrackPurchase(Dictionary<string, string> parameters);


        /// <summary>
        /// True only for a main-season win of level 5. Any other event, a missing key or an
        /// unparsable value gives false.
        /// </summary>
        protected bool CheckTutorialCompletion(string eventName, Dictionary<string, string> paramObjects)
        {
            if (eventName == "WinScenario.win"
                && paramObjects.ContainsKey("lvlTitle")
                && paramObjects.ContainsKey("isMainSeason"))
            {
                int levelNum = -1;
                if (!Int32.TryParse(paramObjects["lvlTitle"], out levelNum))
                    return false;
                bool isMainSeason = false;
                if (!bool.TryParse(paramObjects["isMainSeason"], out isMainSeason))
                    return false;
                if (isMainSeason && levelNum == 5)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for every main-season win, and levelNum is set to the level, except for level 5,
        /// which returns true with levelNum left at -1. For example, lvlTitle "7" in the main
        /// season gives true and 7, "5" gives true and -1, and a non-main win gives false and -1.
        /// </summary>
        protected bool CheckLevelCompletion(string eventName, Dictionary<string, string> paramObjects, out int levelNum)
        {
            levelNum = -1;
            if (eventName == "WinScenario.win"
                && paramObjects.ContainsKey("lvlTitle")
                && paramObjects.ContainsKey("isMainSeason"))
            {
                int parsedLevelNum;
                if (!Int32.TryParse(paramObjects["lvlTitle"], out parsedLevelNum))
                    return false;
                bool isMainSeason = false;
                if (!bool.TryParse(paramObjects["isMainSeason"], out isMainSeason))
                    return false;
                
                if (isMainSeason && parsedLevelNum == 5)
                    return true;

                if (isMainSeason)
                {
                    levelNum = parsedLevelNum;
                    return true;
                }
            }
            return false;
        }

        protected bool CheckRetentionDayN(int day)
        {
            if (!UserProfileController.Instance.IsInitialized)
                return false;
            AbstractUserProfileProvider userProfileProvider = UserProfileController.Instance.UserProfile;
            if (!userProfileProvider.ModelLoaded)
                return false;

            // Counts whole days since install, truncated: 1.9 days counts as day 1, so this is
            // true for the full 24 hours of that day.
            if ((int)DateTime.UtcNow.Subtract(userProfileProvider.AppInstallDate).TotalDays == day)
                return true;
            return false;
        }

        protected int SecondsFromInstall()
        {
            if (!UserProfileController.Instance.IsInitialized)
                return 0;
            AbstractUserProfileProvider userProfileProvider = UserProfileController.Instance.UserProfile;
            if (!userProfileProvider.ModelLoaded)
                return 0;
            // Truncates toward zero to whole seconds.
            return (int)DateTime.UtcNow.Subtract(userProfileProvider.AppInstallDate).TotalSeconds;
        }
    }
}
