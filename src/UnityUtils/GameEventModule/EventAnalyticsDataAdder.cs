/*
 * Adds analytics context to a fixed set of game events: current resource amounts, details of the
 * level being played, and the number of completed bundle downloads. ProcessEvent filters events by
 * id through a hash set built in the constructor. It then writes each value into the shared
 * GameEventsArgs under fixed keys. Any exception raised while collecting is logged and swallowed,
 * so it never reaches the caller.
 */
namespace UnityUtils.GameEventModule
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.SceneManagement;
    using Assets.Modules.utils.singletone;
    using GameSettingsModule;
    using Assets.scripts.inGame.InGameCycleController;
    using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager;
    using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
    using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
    using UnityUtils.GameEventModule;
    using GEM;
    using AssetBundles;

    /// <summary>
    /// Class that collects some additional data for updates in <see cref="EventAnalyticsLogger"/>.
    /// </summary>
    public class EventAnalyticsDataAdder : IGameEventProcessor
    {
        /// <summary>
        /// The events we shuold collect additional data for.
        /// </summary>
        private static string[] interestingEvents = new string[]{

            "PopupManager.openPopup",
            "PopupManager.closePopup",

            "BoostSwitcher.boostUsing",
            "BoostSwitcher.boostClick",

            "StartScenario.startLvl",
            "WinScenario.win",
            "LoseScenario.lose",
            "LoseScenario.prematureExit",
            "WinScenario.WinRewards"
        };

        /// <summary>
        /// The resources we should add to the event in case we see it.
        /// </summary>
        private static string[] interestingResources = new string[]{
            "gold",
            "bonusGold",
            "life",
            "bonusLife",
            "collectableLife",
            "boostHammer",
            "bonusBoostHammer",
            "amuletMoves",
            "bonusAmuletMoves",
            "horn",
            "bonusHorn",
            "amuletBomb",
            "bonusAmuletBomb"
        };

        /// <summary>
        /// Renames some resource ids for the analytics key. For example, horn is reported as
        /// resource.amuletMulticolor, while unmapped ids such as gold keep their own name.
        /// </summary>
        public static Dictionary<string, string> resourceNameMap = new Dictionary<string, string>
        { { "amuletMoves", "amuletBombs" },
          { "horn", "amuletMulticolor" },
          { "amuletBomb", "amuletCombo" },
        };

        /// <summary>
        /// The hash set of events that we should process.
        /// </summary>
        private HashSet<string> eventSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventAnalyticsDataAdder"/> class.
        /// </summary>
        public EventAnalyticsDataAdder()
        {
            // Built once per instance so lookups in ProcessEvent are constant time; the set
            // ignores duplicate entries.
            this.eventSet = new HashSet<string>();
            for (int i = 0; i < interestingEvents.Length; ++i)
            {
                this.eventSet.Add(interestingEvents[i]);
            } // for
        }

        /// <summary>
        /// Processes the event.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="eventArgs">The event arguments.</param>
        public void ProcessEvent(string eventId, GameEventsArgs eventArgs)
        {
            // Events outside the list pass through unchanged.
            if (!this.eventSet.Contains(eventId))
            {
                return;
            }

            // The steps run in order inside one try, so an exception while collecting resources
            // also skips the level info and the bundle count.
            try
            {
                this.StoreResourceValues(eventArgs);
                this.StoreLevelInfo(eventArgs);

                AssetBundleDownloader bd = Singleton<AssetBundleDownloader>.Instance;
                if (bd != null)
                {
                    // Added only when the downloader singleton exists.
                    eventArgs.SetArg("bundles", bd.CompletedOperations().ToString());
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Stores the player level info.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        private void StoreLevelInfo(GameEventsArgs eventArgs)
        {
            // Level details are gathered only while the in-game scene is active; in any other
            // scene nothing is added here.
            if (SceneManager.GetActiveScene().name == SceneGameSettings.Instance[GameScenes.InGame])
            {
                ShuffleInGameCycleController icc = (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
                if (icc != null && icc.CurrentLvl != null)
                {
                    eventArgs.SetArg("level", icc.CurrentLvl.name);
                    eventArgs.SetArg("levelTryID", icc.LevelStartID);

                    eventArgs.SetArg("progress", icc.Progress);
                    List<InGameResource> igrList = icc.CurrentInGameResources;
                    // Each in-game resource adds two args named after its model's Type: Type.left
                    // holds the current amount and Type.total holds the starting amount.
                    foreach (InGameResource igr in igrList)
                    {
                        string type = igr.inGameResorceModel.Type;
                        eventArgs.SetArg(type + ".left", igr.Amount.ToString());
                        eventArgs.SetArg(type + ".total", igr.inGameResorceModel.StartAmount.ToString());
                    }

                    LobbyToInGamePasser l2igp = LobbyToInGamePasser.getInstance();
                    if (l2igp != null && l2igp.TargetSelector != null)
                    {
                        eventArgs.SetArg("levelFGID", l2igp.TargetSelector.GetFocusGroupID());
                    }
                    else
                    {
                        // Without a lobby passer or target selector, the focus group id defaults
                        // to 1.
                        eventArgs.SetArg("levelFGID", 1);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the resource values.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        private void StoreResourceValues(GameEventsArgs eventArgs)
        {
            // The provider component is cast directly, so a component of another type throws, and
            // ProcessEvent catches the exception.
            CommonGEManager ge = (CommonGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            if (ge == null)
            {
                // game is exiting!
                return;
            }
            CommonGEModelManager gemm = (CommonGEModelManager)ge.getModelManager();

            if (gemm == null)
            {
                return;
            }

            for (int i = 0; i < interestingResources.Length; ++i)
            {
                ResourceModel rm = (ResourceModel)gemm.getModelByName(typeof(ResourceModel), interestingResources[i]);
                // Unknown resources, and resources without user data, are skipped rather than
                // reported as zero.
                if (rm == null || rm.ResourceUserData == null)
                {
                    continue;
                }

                string value = rm.ResourceUserData.Value.ToString();
                // An infinite resource reports inf instead of its stored value.
                if (rm.ResourceUserData.IsInfinited == true)
                {
                    value = "inf";
                }

                string key = interestingResources[i];
                if (resourceNameMap.ContainsKey(key))
                {
                    key = resourceNameMap[key];
                }

                // Final key example: amuletBomb is written as resource.amuletCombo.
                eventArgs.SetArg("resource." + key, value);
            }
        }
    }
}
