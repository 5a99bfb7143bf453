/*
 * Pushes the editor's pending model changes to the server in three phases, then uploads any
 * generated SQLite migrations and reports the outcome. Save first drops Hidden models locally,
 * then works through queues of Removed, Created and Modified models built by GetModelQueue. Each
 * step issues one asynchronous server call, and its callback dequeues the model and starts the
 * next, so only one request is in flight at a time. When migrationGenerationEnabled is set, level
 * callbacks append SQL commands to the two MigrationModel lists, which are uploaded after the last
 * update, levels first and then gems. Every failure path nulls its queue and raises
 * savingCompleteEvent with a message, while success raises it with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.modules.MigrationManager;
using SQLite;
using Assets.scripts.inGame;
using Assets.modules.utils.Json;
using Match3Editor.ServerApi;
using UnityEngine;


namespace Assets.Scripts.Loader
{
    public class GEModelsServerSaver
    {
        /// <summary>
        /// Raised at the end of a Save: the string is the error message on failure and null on
        /// success.
        /// </summary>
        public event Action<GEModelsServerSaver, string> savingCompleteEvent;

        public const string InGameModelTableName = "inGameModels";

        private readonly EditorJBGEModelManager modelManager;
        /// <summary>
        /// Serializes a model into the JSONArray sent to the server, keyed by the model's runtime
        /// type; CreateNextModel and UpdateNextModel index it directly, so every queued type needs
        /// an entry.
        /// </summary>
        private readonly Dictionary<Type, AbstractModelProviderStrategy> modelStrategies;
        /// <summary>
        /// Only these types are scanned for Hidden models in RemoveHiddenModels.
        /// </summary>
        private readonly List<Type> supportedModelsType;
        /// <summary>
        /// Turns a level or its InGame model into a SQLite command string; a type without an entry
        /// simply produces no migration command.
        /// </summary>
        private readonly Dictionary<Type, AbstractModelProviderStrategy> migrationStrategies;
        private readonly bool migrationGenerationEnabled;
        /// <summary>
        /// Each queue is non-null only while its phase runs; Save refuses to start while any of the
        /// three is set.
        /// </summary>
        private Queue<GEModel> modelsOnRemoving;
        private Queue<GEModel> modelsOnCreating;
        private Queue<GEModel> modelsOnUpdating;
        private BaseServerApi serverApi;
        /// <summary>
        /// Collect the SQL commands for the Levels and Gems databases during one Save; both are
        /// recreated at the start of each Save.
        /// </summary>
        private MigrationModel levelMigrationModel;
        private MigrationModel gemsMigrationModel;

        public GEModelsServerSaver(EditorJBGEModelManager modelManager, Dictionary<Type, AbstractModelProviderStrategy> modelStrategies, BaseServerApi serverApi, Dictionary<Type, AbstractModelProviderStrategy> migrationStrategies)
        {
            this.modelManager = modelManager;
            this.modelStrategies = modelStrategies;
            this.serverApi = serverApi;
            this.migrationStrategies = migrationStrategies;

            this.supportedModelsType = new List<Type>() {
                typeof(LvlModel),
                typeof(EpisodeModel),
                typeof(SeasonModel),
                typeof(InGameSelectorModel)
            };
            // Migration commands are collected only when the server api reports a mobile host.
            this.migrationGenerationEnabled = serverApi.IsMobileHost;


        }

        public void Save()
        {

            // A non-null queue means an earlier Save is still waiting on a server callback; the
            // completion and failure paths set the queues back to null.
            if (modelsOnRemoving != null || modelsOnCreating != null || modelsOnUpdating != null)
            {
                Debug.LogError("queues != null");
                return;
            }
            
            modelManager.LogModelsStatus();

            // Fresh command lists for this run, so commands gathered by an earlier Save are not
            // sent again.
            gemsMigrationModel = new MigrationModel(DebugModel.currentInGameVersion, DBFileNames.Gems, new List<string>(), 0);
            levelMigrationModel = new MigrationModel(DebugModel.currentInGameVersion, DBFileNames.Levels, new List<string>(), 0);
            
            // Hidden models are dropped locally with no server call, before the Removed queue is
            // built.
            RemoveHiddenModels();
            // Starts the callback chain: removal leads into creating, which leads into updating.
            RemoveModels();
            
        }

        private void RemoveHiddenModels()
        {
            // Hidden models are gathered first and removed afterwards, so RemoveModel is not
            // called while ForEach walks the lists returned by getModels.
            List<GEModel> hiddenModels = new List<GEModel>();
            supportedModelsType.ForEach(modelType =>
            {
                modelManager.getModels(modelType).ForEach(model =>
                {
                    if (model.status == GEModel.GEMStatus.Hidden)
                        hiddenModels.Add(model);
                });
            });

            hiddenModels.ForEach(model => { modelManager.RemoveModel(model); });
        }

        /////////////////// Model removing /////////////////////

        private void RemoveModels()
        {
            modelsOnRemoving = GetModelQueue(GEModel.GEMStatus.Removed);
            RemoveNextModel();

        }

        private void RemoveNextModel()
        {
            if (modelsOnRemoving.Count > 0)
            {
                // Peek, not Dequeue: the model stays at the head while the request runs, so
                // OnRemovingModelComplete can dequeue exactly the model that was answered.
                GEModel model = modelsOnRemoving.Peek();
                Type modelType = model.GetType();

                if (model is SeasonModel)
                {
                    serverApi.DeleteSeason(((SeasonModel)model).Id, OnRemovingModelComplete);
                }
                else if (model is EpisodeModel)
                {
                    serverApi.DeleteEpisode(((EpisodeModel)model).SeasonId, ((EpisodeModel)model).Id, OnRemovingModelComplete);
                }
                else if (model is LvlModel)
                {
                    // Level and selector deletes address the full path from the season down, read
                    // through the Episode and Level references.
                    serverApi.DeleteLvl(((LvlModel)model).Episode.SeasonId, ((LvlModel)model).EpisodeId, ((LvlModel)model).Id, OnRemovingModelComplete);
                }
                else if (model is InGameSelectorModel)
                {
                    serverApi.DeleteInGameSelector(((InGameSelectorModel)model).Level.Episode.SeasonId, ((InGameSelectorModel)model).Level.EpisodeId, ((InGameSelectorModel)model).Level.Id, ((InGameSelectorModel)model).Id, OnRemovingModelComplete);
                }
                else
                {
                    // An unknown type ends the whole Save; the model is left at the head of the
                    // discarded queue.
                    modelsOnRemoving = null;
                    OnSavingFailComplete(String.Format("unknown model type: {0}!", modelType.Name));
                }
            }
            else
            {
                onRemovingComplete();
            }

        }

        private void OnRemovingModelComplete(string answer, IServerError error)
        {
            // An empty answer counts as a failure even with no error object, and the message is
            // then "empty answer".
            if (string.IsNullOrEmpty(answer) || error != null)
            {
                modelsOnRemoving = null;
                OnSavingFailComplete(error != null ? error.Msg : "empty answer");
            }
            else
            {
                GEModel model = modelsOnRemoving.Dequeue();
                // The model is removed locally only after the server has confirmed the delete.
                modelManager.RemoveModel(model);

                if (migrationGenerationEnabled)
                {
                    // Only level removals produce a migration; deleted seasons, episodes and
                    // selectors add no command.
                    if (model is LvlModel)
                    {
                        levelMigrationModel.SQLiteCommands.Add(GetLevelMigrationCommandOnLevelRemove((LvlModel)model));
                    }
                }

                RemoveNextModel();
            }
        }


        private string GetLevelMigrationCommandOnLevelRemove(LvlModel level)
        {
            // Single quotes are doubled so the name stays inside the SQL string literal, e.g.
            // Lake's Edge becomes 'Lake''s Edge'. A null name formats as an empty string, giving
            // WHERE name = ''.
            string name = level.Name == null ? null : level.Name.Replace("'", "''");
            string delCommand = String.Format("DELETE FROM {0} WHERE name = '{1}'", GEModelsServerSaver.InGameModelTableName, name);
            return delCommand;
        }

        private void onRemovingComplete()
        {
            modelsOnRemoving = null;
            // The removal phase finished without error, so creation starts next.
            CreateModels();
        }

        /////////////////// Model creating /////////////////////

        private void CreateModels()
        {
            modelsOnCreating = GetModelQueue(GEModel.GEMStatus.Created);

            CreateNextModel();
        }

        private void CreateNextModel()
        {
            if (modelsOnCreating.Count > 0)
            {
                GEModel model = modelsOnCreating.Peek();
                Type modelType = model.GetType();

                JSONArray jmodels = new JSONArray();

                // The strategy writes the serialized model into jmodels, and jmodels[0] is the
                // payload sent below; a null return aborts the Save.
                List<object> preparedModels = modelStrategies[modelType].PrepareModels(modelType, new List<object>() { model }, jmodels, false);
                if (preparedModels == null)
                {
                    modelsOnCreating = null;
                    OnSavingFailComplete(String.Format("model strategy errror! modelType:{0} modelId:{1}", modelType.Name, model.Id));
                    return;
                }

                if (model is SeasonModel)
                {
                    serverApi.CreateSeason(jmodels[0].ToString(), OnCreatingModelComplete);
                }
                else if (model is EpisodeModel)
                {
                    serverApi.CreateEpisode(jmodels[0].ToString(), ((EpisodeModel)model).SeasonId, OnCreatingModelComplete);
                }
                else if (model is LvlModel)
                {
                    serverApi.CreateLvl(jmodels[0].ToString(), ((LvlModel)model).Episode.SeasonId, ((LvlModel)model).EpisodeId, OnCreatingModelComplete);
                }
                else if (model is InGameSelectorModel)
                {
                    serverApi.CreateInGameSelector(jmodels[0].ToString(), ((InGameSelectorModel)model).Level.Episode.SeasonId, ((InGameSelectorModel)model).Level.EpisodeId, ((InGameSelectorModel)model).Level.Id, OnCreatingModelComplete);
                }
                else
                {
                    modelsOnCreating = null;
                    OnSavingFailComplete(String.Format("unknown model type: {0}!", modelType.Name));
                }
            }
            else
            {
                onCreatingComplete();
            }
        }

        private void OnCreatingModelComplete(string answer, IServerError error)
        {
            if (string.IsNullOrEmpty(answer) || error != null)
            {
                modelsOnCreating = null;
                OnSavingFailComplete(error != null ? error.Msg : "empty answer");
            }
            else
            {
                GEModel model = modelsOnCreating.Dequeue();
                JSONNode node = JSON.Parse(answer);
                if (node == null)
                {
                    modelsOnCreating = null;
                    OnSavingFailComplete("server answer is not json!");
                    return;
                }
                // An answer that parses but has no "id" field fails the Save.
                if (JSON.IsNull(node, "id"))
                {
                    modelsOnCreating = null;
                    OnSavingFailComplete(error != null ? error.Msg : "server answer has not id field!");
                    return;
                }
                // The server-assigned id replaces the local one, e.g. an answer {"id": 42} sets
                // model.Id to 42. Marking it Actual keeps it out of later Created queues.
                model.Id = node["id"].AsInt;
                model.status = GEModel.GEMStatus.Actual;
                if (model is LvlModel)
                {
                    LvlModel lvl = (LvlModel)model;
                    if (lvl.InGame != null)
                    {
                        // The level's InGame model takes the level's new id and name, so the
                        // migration built below uses the server id.
                        lvl.InGame.Id = lvl.Id;
                        lvl.InGame.Name = lvl.Name;
                    }
                }

                if (migrationGenerationEnabled && model is LvlModel)
                {
                    LvlModel level = (LvlModel)model;

                    // Both migrations are built only for a level that has an InGame model;
                    // otherwise neither list grows.
                    if (level.InGame != null)
                    {
                        string migration = GetLevelMigrationCommandOnLevelUpdate(level.InGame);
                        if (migration != null)
                            levelMigrationModel.SQLiteCommands.Add(migration);

                        migration = GetLevelGemMigrationCommandOnLevelUpdate(level);
                        if (migration != null)
                            gemsMigrationModel.SQLiteCommands.Add(migration);
                    }

                }

                // Moves on to the next model, or on to updating once the queue is empty.
                CreateNextModel();
            }
        }

        /// <summary>
        /// Runs the migration strategy registered for the level's type against the "levels" table
        /// of the Gems database. It returns null, after logging, when no strategy exists or the
        /// strategy yields nothing; otherwise it returns the first prepared item, cast to string.
        /// </summary>
        private string GetLevelGemMigrationCommandOnLevelUpdate(LvlModel model)
        {
            Type type = model.GetType();

            if (migrationStrategies.ContainsKey(type) == false)
            {
                Debug.Log(String.Format("no migration strategy for {0} type", type.Name));
                return null;
            }

            SQLiteModelProviderStrategyInputData inputData = new SQLiteModelProviderStrategyInputData(SqliteDatabaseManager.Instance.GetDatabase(DBFileNames.Gems), "levels");

            List<object> sqlModels = migrationStrategies[type].PrepareModels(type, new List<object>() { model }, inputData, false);
            if(sqlModels == null || sqlModels.Count <= 0)
            {
                Debug.LogError(String.Format("can not build migration for {0}!", type.Name));
                return null;
            }
            string migrationCommand = (string)sqlModels[0];
            return migrationCommand;

        }
        /// <summary>
        /// Same as the gems variant, but for the InGame model against InGameModelTableName in the
        /// Levels database; callers skip a null result.
        /// </summary>
        private string GetLevelMigrationCommandOnLevelUpdate(InGameModel model)
        {
            Type type = model.GetType();

            if (migrationStrategies.ContainsKey(type) == false)
            {
                Debug.Log(String.Format("no migration strategy for {0} type", type.Name));
                return null;
            }

            SQLiteModelProviderStrategyInputData inputData = new SQLiteModelProviderStrategyInputData(SqliteDatabaseManager.Instance.GetDatabase(DBFileNames.Levels), InGameModelTableName);

            List<object> sqlModels = migrationStrategies[type].PrepareModels(type, new List<object>() { model }, inputData, false);
            if (sqlModels == null || sqlModels.Count <= 0)
            {
                Debug.LogError(String.Format("can not build migration for {0}!", type.Name));
                return null;
            }
            string migrationCommand = (string)sqlModels[0];
            return migrationCommand;
        }

        private void onCreatingComplete()
        {
            modelsOnCreating = null;
            UpdateModels();
        }

        /////////////////// Model updating /////////////////////
        private void UpdateModels()
        {
            modelsOnUpdating = GetModelQueue(GEModel.GEMStatus.Modified);

            UpdateNextModel();
        }

        private void UpdateNextModel()
        {
            if (modelsOnUpdating.Count > 0)
            {
                GEModel model = modelsOnUpdating.Peek();
                Type modelType = model.GetType();

                JSONArray jmodels = new JSONArray();
                // Unlike creation, the server answer is never parsed here, so the model keeps its
                // current id.
                if (modelStrategies[modelType].PrepareModels(modelType, new List<object>() { model }, jmodels, false) == null)
                {
                    modelsOnUpdating = null;
                    OnSavingFailComplete(String.Format("model strategy errror! modelType:{0} modelId:{1}", modelType.Name, model.Id));
                    return;
                }
                
                if (model is SeasonModel)
                {
                    serverApi.SaveSeason(jmodels[0].ToString(), ((SeasonModel)model).Id, OnUpdatingModelComplete);
                }
                else if (model is EpisodeModel)
                {
                    serverApi.SaveEpisode(jmodels[0].ToString(), ((EpisodeModel)model).SeasonId, ((EpisodeModel)model).Id, OnUpdatingModelComplete);
                }
                else if (model is LvlModel)
                {
                    serverApi.SaveLvl(jmodels[0].ToString(), ((LvlModel)model).Episode.SeasonId, ((LvlModel)model).EpisodeId, ((LvlModel)model).Id, OnUpdatingModelComplete);
                    
                }
                else if (model is InGameSelectorModel)
                {
                    serverApi.SaveSelector(jmodels[0].ToString(), ((InGameSelectorModel)model).Level.Episode.SeasonId, ((InGameSelectorModel)model).Level.EpisodeId, ((InGameSelectorModel)model).Level.Id, ((InGameSelectorModel)model).Id, OnUpdatingModelComplete);
                }
                else
                {
                    modelsOnUpdating = null;
                    OnSavingFailComplete(String.Format("unknown model type: {0}!", modelType.Name));
                }
            }
            else
            {
                OnUpdatingComplete();
            }

        }

        private void OnUpdatingModelComplete(string answer, IServerError error)
        {
            if (string.IsNullOrEmpty(answer) || error != null)
            {
                modelsOnUpdating = null;
                OnSavingFailComplete(error != null ? error.Msg : "empty answer");
            }
            else
            {
                GEModel model = modelsOnUpdating.Dequeue();
                // An update success only marks the model Actual, then repeats the InGame sync and
                // migration steps used after creation.
                model.status = GEModel.GEMStatus.Actual;
                if (model is LvlModel)
                {
                    LvlModel lvl = (LvlModel)model;
                    if (lvl.InGame != null)
                    {
                        lvl.InGame.Id = lvl.Id;
                        lvl.InGame.Name = lvl.Name;
                    }
                }

                if (migrationGenerationEnabled && model is LvlModel)
                {
                    LvlModel level = (LvlModel)model;

                    if (level.InGame != null)
                    {
                        string migration = GetLevelMigrationCommandOnLevelUpdate(level.InGame);
                        if (migration != null)
                            levelMigrationModel.SQLiteCommands.Add(migration);

                        migration = GetLevelGemMigrationCommandOnLevelUpdate(level);
                        if (migration != null)
                            gemsMigrationModel.SQLiteCommands.Add(migration);
                    }
                }

                UpdateNextModel();
            }
        }

        private void OnUpdatingComplete()
        {
            modelsOnUpdating = null;
            // The levels migration is uploaded only when it holds commands; either way the chain
            // continues into OnSavingSuccessComplete, which handles the gems migration.
            if(levelMigrationModel.SQLiteCommands.Count > 0)
                SaveMigration(levelMigrationModel, OnSavingSuccessComplete);
            else
                OnSavingSuccessComplete();
        }

        private void SaveMigration(MigrationModel migration, Action callback)
        {
            
            JSONClass json = new JSONClass();
            json["requiredIngameVersion"].AsInt = migration.RequiredInGameVersion;
            json["database"] = migration.DatabaseName;
            json["createdAt"].AsInt = migration.CreatedAt;
            json["commands"] = new JSONArray();
            foreach(string command in migration.SQLiteCommands)
            {
                json["commands"][-1] = command;
            }

            // The callback runs whether or not the upload succeeded: an upload error is only
            // logged and does not turn the Save into a failure.
            serverApi.SaveMigration(json, (string answer, IServerError error) =>
            {
                if(error != null || string.IsNullOrEmpty(answer))
                {
                    Debug.LogError("migration saving on server error!");
                }
                callback();
            });
        }

        /////////////////// Save complete /////////////////////
        private void OnSavingFailComplete(string errorMsg)
        {
            // Subscribers get the non-null message, which tells them this Save failed.
            levelMigrationModel = null;

            Debug.LogError(errorMsg);
            if (savingCompleteEvent != null)
                savingCompleteEvent(this, errorMsg);
        }

        private void OnSavingSuccessComplete()
        {
            levelMigrationModel = null;

            // Runs after the levels migration step; the gems migration is uploaded only when it
            // has commands.
            if (gemsMigrationModel.SQLiteCommands.Count > 0)
                SaveMigration(gemsMigrationModel, OnGemsMigrationSavingComplete);
            else
                OnGemsMigrationSavingComplete();
        }

        private void OnGemsMigrationSavingComplete()
        {
            gemsMigrationModel = null;

            modelManager.LogModelsStatus();

            // Final step of a successful Save; the null message tells subscribers that nothing
            // failed.
            if (savingCompleteEvent != null)
                savingCompleteEvent(this, null);
        }

        //////////////// utils /////////////

        //models dependency has one restriction: LvlModel->InGameSelectorModel !!!
        private Queue<GEModel> GetModelQueue(GEModel.GEMStatus status)
        {
            // Builds the processing order for one status. It takes each season from
            // CalcSeasonForest, then its sorted episodes, then each episode's levels from
            // CalcEpisodeLvlForest, with each level followed by its selectors. For example, a
            // Created season S with episode E, level L and selectors A and B, all Created, gives
            // the queue S, E, L, A, B.
            Dictionary<string, HashSet<InGameSelectorModel>> levelToSelectors = new Dictionary<string, HashSet<InGameSelectorModel>>();
            List<GEModel> selectors = modelManager.getModels(typeof(InGameSelectorModel));
            for(int i = 0; i < selectors.Count; i++)
            {
                GEModel model = selectors[i];
                InGameSelectorModel selector = model as InGameSelectorModel;
                if (selector.status != status)
                    continue;

                HashSet<InGameSelectorModel> levelSelectors;
                // Selectors are grouped by their level's name rather than by reference, and the
                // same name is used for lookup below.
                if(false == levelToSelectors.TryGetValue(selector.Level.name, out levelSelectors))
                {
                    levelSelectors = new HashSet<InGameSelectorModel>();
                    levelToSelectors.Add(selector.Level.name, levelSelectors);
                }
                levelSelectors.Add(selector);
            }
            Queue<GEModel> result = new Queue<GEModel>();
            List<SeasonModel> forest = modelManager.CalcSeasonForest();
            
            for(int i = 0;i<forest.Count;i++)
            {
                SeasonModel season = forest[i];
                // A child is still visited when its parent's status differs, so a Modified episode
                // under an Actual season is queued.
                if (season.status == status)
                        result.Enqueue(season);

                List<EpisodeModel> sortedEpisodes = modelManager.GetSortedSeasonEpisodes(season);
                for (int j = 0; j < sortedEpisodes.Count; j++)
                {
                    EpisodeModel episode = sortedEpisodes[j];
                    if (episode.status == status)
                        result.Enqueue(episode);

                    List<LvlModel> lvlForest = modelManager.CalcEpisodeLvlForest(episode);
                    for (int k = 0; k < lvlForest.Count; k++)
                    {
                        LvlModel level = lvlForest[k];
                        if (level.status == status)
                            result.Enqueue(level);

                        HashSet<InGameSelectorModel> levelSelectors;
                        // Selectors whose level is not reached through these forests never enter
                        // the queue.
                        if(levelToSelectors.TryGetValue(level.name, out levelSelectors))
                        {
                            foreach(InGameSelectorModel selector in levelSelectors)
                            {
                                if (selector.status == status)
                                    result.Enqueue(selector);
                            }
                        }
                    }
                }
                
            }

            return result;
        }
    }
}
