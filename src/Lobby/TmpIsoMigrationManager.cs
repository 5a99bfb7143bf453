/*
 * Rewrites the saved user data of a few named iso objects according to quest progress.
 * TryApplyIsoMigration looks up the object's name in the migrations table and checks its entries
 * from last to first. It acts on the first entry whose quest state is numerically above the listed
 * state: either it copies the state from the composite parent or it forces a named state. Both
 * paths edit the user data JSON and submit it through the user data manager found via
 * ComponentProvider. The outcome is logged, and any exception is caught and logged so it does not
 * leave the method.
 */
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lobby
{
    public static class TmpIsoMigrationManager
    {
        /// <summary>
        /// Keys are object names matched against staticObject.Name. Values are stored as object and
        /// cast back to description arrays. A state name of FROM_COMPOSITE means the state is
        /// copied from the composite parent. Later entries for an object take priority because they
        /// are checked first.
        /// </summary>
        private static Dictionary<object, object> migrations = new Dictionary<object, object>
        {
            {
                "umbrellaPier_food",
                new[]
                {
                    new TmpIsoMigrationDescription("umbrellaPier_food", FROM_COMPOSITE, "replace_the_furniture", QuestState.Success),
                    new TmpIsoMigrationDescription("umbrellaPier_food", FROM_COMPOSITE, "take_out_the_trash_clone_1", QuestState.Success),
                }
            },
            {
                "LianasBlockCave1",
                new[]
                {
                    new TmpIsoMigrationDescription("LianasBlockCave1", "off", "explore_a_cave", QuestState.Success),
                }
            },
            {
                "piers_broken_boards",
                new[]
                {
                    new TmpIsoMigrationDescription("piers_broken_boards", "2", "repair_pier", QuestState.Success),
                    new TmpIsoMigrationDescription("piers_broken_boards", "2", "Pier_repairs", QuestState.Success),
                    new TmpIsoMigrationDescription("piers_broken_boards", "2", "to_repair_the_wharf_clone_0_clone_0", QuestState.Success),
                }
            },
        };

        private class TmpIsoMigrationDescription
        {
            public string objectName;
            public string stateName;
            public string questName;
            public QuestState questState;

            public TmpIsoMigrationDescription(string objectName, string stateName, string questName, QuestState questState)
            {
                this.objectName = objectName;
                this.stateName = stateName;
                this.questName = questName;
                this.questState = questState;
            }
        }

        /// <summary>
        /// unnecessary means no quest qualified. redundant means the data already matched the
        /// target. ok means a modification was submitted. error means a manager, model or parent
        /// was missing.
        /// </summary>
        private enum MigrationResult
        {
            unnecessary,
            ok,
            redundant,
            error,
        }

        private const string FROM_COMPOSITE = "FROM_COMPOSITE";

        /// <summary>
        /// Looked up again on every access. Null when no AbstractGEManager is registered.
        /// </summary>
        private static AbstractGEModelManager ModelManager
        {
            get
            {
                var abstractGEManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;

                if (abstractGEManager == null)
                {
                    return null;
                }

                return abstractGEManager.getModelManager();
            }
        }

        private static AbstractGEUserDataManager UserDataManager
        {
            get
            {
                var abstractGEManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;

                if (abstractGEManager == null)
                {
                    return null;
                }

                return abstractGEManager.getUserDataManager();
            }
        }

        public static void TryApplyIsoMigration(Assets.Scripts.Lobby.AbstractIsoStaticObject staticObject, IsoModelUserData ud)
        {
            if (!migrations.ContainsKey(staticObject.Name))
            {
                return;
            }

            try
            {
                var result = MigrationResult.unnecessary;
                var migrationData = migrations[staticObject.Name] as TmpIsoMigrationDescription[];

                for (int i = migrationData.Length - 1; i >= 0; i--)
                {
                    // The comparison uses the enum's underlying numbers and is strict, so a quest
                    // exactly in the listed state does not trigger the entry.
                    if (QuestLog.GetQuestState(migrationData[i].questName) > migrationData[i].questState)
                    {
                        if (migrationData[i].stateName == FROM_COMPOSITE)
                        {
                            result = ApplyStateFromComposite(staticObject, ud);
                        }
                        else
                        {
                            result = ApplyState(ud, migrationData[i].stateName);
                        }

                        // Only the first qualifying entry, counted from the end, is applied.
                        break;
                    }
                }

                switch (result)
                {
                    case MigrationResult.unnecessary:
                        DebugConsole.Log("Migration is unnecessary for object " + staticObject.Name, staticObject, LogType.Log, true);
                        break;

                    case MigrationResult.ok:
                        DebugConsole.Log("Migration applied for object " + staticObject.Name, staticObject, LogType.Log, true);
                        break;

                    case MigrationResult.redundant:
                        DebugConsole.Log("Migration is redundant for object " + staticObject.Name, staticObject, LogType.Log, true);
                        break;

                    case MigrationResult.error:
                        DebugConsole.Log("Failed to apply migration for object " + staticObject.Name, staticObject, LogType.Log, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugConsole.Log("Something went wrong during migration " + ex, LogType.Exception);
            }
        }

        private static MigrationResult ApplyStateFromComposite(Assets.Scripts.Lobby.AbstractIsoStaticObject staticObject, IsoModelUserData ud)
        {
            // A TopParent equal to the object itself means it is not part of a composite.
            var compositeParent = staticObject.TopParent;

            if (compositeParent == staticObject)
            {
                DebugConsole.Log("Cant apply migration from composite, object has no composite parent " + staticObject.Name, LogType.Error);
                return MigrationResult.error;
            }

            var modelManager = ModelManager;

            if (modelManager == null)
            {
                DebugConsole.Log("Failed to get ModelManager", LogType.Error, true);
                return MigrationResult.error;
            }

            var userDataManager = UserDataManager;

            if (userDataManager == null)
            {
                DebugConsole.Log("Failed to get UserDataManager", LogType.Error, true);
                return MigrationResult.error;
            }

            var compositeParentModel = modelManager.getModelByName(typeof(IsoModel), compositeParent.Name) as IsoModel;

            if (compositeParentModel == null)
            {
                DebugConsole.Log("Failed to get isoModel " + compositeParent.Name, LogType.Error);
                return MigrationResult.error;
            }

            var compositeParentUd = compositeParentModel.UserData as IsoModelUserData;

            if (compositeParentUd == null)
            {
                DebugConsole.Log("IsoModelUserData is null", LogType.Error);
                return MigrationResult.error;
            }

            // If the state, build start and build state already equal the parent's, the bought
            // names decide. The same array reference, or equal names in the same order, returns
            // redundant. The same names in a different order count as different and get rewritten.
            if (ud.StateName == compositeParentUd.StateName
                && ud.BuildStartedAt == compositeParentUd.BuildStartedAt
                && ud.BuildStateName == compositeParentUd.BuildStateName)
            {
                var ownBoughtNames = ud.BoughtStateNames;
                var parentBoughtNames = compositeParentUd.BoughtStateNames;

                if (ownBoughtNames == parentBoughtNames)
                {
                    return MigrationResult.redundant;
                }

                if (ownBoughtNames.Length == parentBoughtNames.Length)
                {
                    var sameBoughtNames = true;

                    for (int i = 0; i < ownBoughtNames.Length; i++)
                    {
                        if (ownBoughtNames[i] != parentBoughtNames[i])
                        {
                            sameBoughtNames = false;
                            break;
                        }
                    }

                    if (sameBoughtNames)
                    {
                        return MigrationResult.redundant;
                    }
                }
            }

            var ndJson = ud.Json;
            var parentJson = compositeParentUd.Json;

            // stName mirrors the parent: it is copied when present and removed otherwise.
            if (parentJson.ContainsKey("stName"))
            {
                ndJson["stName"] = parentJson["stName"].Value;
            }
            else
            {
                ndJson.Remove("stName");
            }

            // A fresh array is built from the parent's string values instead of reusing the
            // parent's node.
            var parentBoughtStateNames = parentJson.ContainsKey("stNameBought") ? parentJson["stNameBought"].AsArray : null;

            if (parentBoughtStateNames != null)
            {
                var newValue = new JSONArray();

                for (int i = 0; i < parentBoughtStateNames.Count; i++)
                {
                    newValue.Add(parentBoughtStateNames[i].Value);
                }

                ndJson["stNameBought"] = newValue;
            }
            else
            {
                ndJson.Remove("stNameBought");
            }

            // Build fields are removed whether or not the parent had them, so any pending build on
            // this object is cleared.
            ndJson.Remove("buildStartedAt");
            ndJson.Remove("buildStName");

            // The edited JSON becomes a modification created from ud and is submitted through the
            // user data manager.
            userDataManager.applayUDModification(
                ud.CreateModification(ndJson.ToString()),
                true,
                false,
                false);

            return MigrationResult.ok;
        }

        private static MigrationResult ApplyState(IsoModelUserData ud, string stateName)
        {
            // Only the current state name is checked here. The bought list and build fields are
            // not compared.
            if (ud.StateName == stateName)
            {
                return MigrationResult.redundant;
            }

            var userDataManager = UserDataManager;

            if (userDataManager == null)
            {
                DebugConsole.Log("failed to get UserDataManager", LogType.Error, true);
                return MigrationResult.error;
            }

            var ndJson = ud.Json;
            ndJson["stName"] = stateName;

            // A missing bought list starts empty, and the target name is added at most once.
            // Bought ["1"] with state "2" becomes ["1","2"]; a list already holding "2" stays as
            // it is.
            var boughtStateNames = ndJson.ContainsKey("stNameBought") ? ndJson["stNameBought"].AsArray : new JSONArray();
            var alreadyBought = false;

            for (int i = 0; i < boughtStateNames.Count; i++)
            {
                if (boughtStateNames[i].Value == stateName)
                {
                    alreadyBought = true;
                    break;
                }
            }

            if (!alreadyBought)
            {
                boughtStateNames.Add(stateName);
            }

            ndJson["stNameBought"] = boughtStateNames;

            // Clearing the build fields drops any construction in progress, so the forced state
            // takes effect directly.
            ndJson.Remove("buildStartedAt");
            ndJson.Remove("buildStName");

            userDataManager.applayUDModification(
                ud.CreateModification(ndJson.ToString()),
                true,
                false,
                false);

            return MigrationResult.ok;
        }
    }
}
