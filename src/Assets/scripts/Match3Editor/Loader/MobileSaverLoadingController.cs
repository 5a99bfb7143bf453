/*
 * Exports a chosen slice of the editor's models into SQLite files and copies the results into
 * streaming assets. Awake takes the model manager from the registered EditorGEManager, copies the
 * files in ./Stuff/EmptyGems into streaming assets and builds the provider for selector in-game
 * models. saveModels picks seasons, episodes, levels and selectors, keeps only default focus-group
 * selectors, empties the inGameModels table and loads in-game data, after which InGameLoaded
 * starts the saves. Four flags, each set by one step, trigger the final copy once all four are
 * true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Modules.utils.FileUtils;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils.TypeUtils;
using Assets.scripts.inGame;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Loader;
using Match3Editor.ServerApi;
using SQLite;
using UnityEngine;

namespace Assets.Scripts.Match3Editor.Loader
{
    public class MobileSaverLoadingController : MonoBehaviour
    {
        /// <summary>
        /// Created in InitModelProviders and created again in InGameLoaded after the gems file is
        /// deleted.
        /// </summary>
        private BaseModelProvider secondAllModelsProvider;
        private BaseModelProvider lvlInGameModelsProvider;
        private BaseModelProvider selectorInGameModelsProvider;
        
        [SerializeField] private UIInput episodeCountInput; 
        [SerializeField] private UILabel logsLabel;
        [SerializeField] private UILabel logsLabel1;
        [SerializeField] private UILabel logsLabel2;
        [SerializeField] private UILabel logsLabel3;
        [SerializeField] private UILabel logsLabel4;

        [SerializeField] private UIInput chestSeasonNameInput;
        [SerializeField] private UIInput chestEpisodeCountInput;

        private EditorJBGEModelManager modelManager;
        private IServerAPI serverApi;
        
        /// <summary>
        /// Filled by SelectLevels in saveModels and read by InGameLoaded; selectors is narrowed in
        /// place before the in-game load.
        /// </summary>
        private HashSet<SeasonModel> seasons;
        private HashSet<EpisodeModel> episodes;
        private HashSet<LvlModel> lvls;
        private HashSet<InGameSelectorModel> selectors;

        /// <summary>
        /// Type-to-models map handed to the gems provider; InGameLoaded builds every list in it.
        /// </summary>
        private Dictionary<Type, List<object>> allModels;

        /// <summary>
        /// Every flag setter, whether it sets true or false, calls OnBundlePartSaved, so the last
        /// of the four to become true starts the copy.
        /// </summary>
        public bool ModelsSaved
        {
            get { return _modelsSaved; }
            set { _modelsSaved = value; OnBundlePartSaved(); }
        }

        private bool _modelsSaved = false;

        public bool LvlSaved
        {
            get { return _lvlSaved; }
            set { _lvlSaved = value; OnBundlePartSaved(); }
        }
        private bool _lvlSaved = false;

        public bool AdaptivitySaved
        {
            get { return _adaptivitySaved; }
            set { _adaptivitySaved = value; OnBundlePartSaved(); }
        }

        private bool _adaptivitySaved;

        public bool TimeUpdated
        {
            get { return _timeUpdated; }
            set
            {
                _timeUpdated = value;
                OnBundlePartSaved();
            }
        }

        private bool _timeUpdated;
        
        /// <summary>
        /// Entry point for an export; it relies on Awake having set modelManager.
        /// </summary>
        public void saveModels()
        {
            // Requests episodes of two seasons: the main season with the count from
            // episodeCountInput and the season named in chestSeasonNameInput with its own count.
            // int.Parse throws FormatException on non-numeric text, and the initializer throws
            // ArgumentException if the chest season name equals the main season's name.
            modelManager.SelectLevels(new Dictionary<string, int> {{modelManager.MainSeason.Name, int.Parse(episodeCountInput.value)}, {chestSeasonNameInput.value, int.Parse(chestEpisodeCountInput.value)}}, out seasons, out episodes, out lvls,
                out selectors);
            // The selectors are copied and the original set cleared, so the same set instance that
            // InGameLoaded later reads is refilled with only the kept selectors.
            HashSet<InGameSelectorModel> defaultLvlSelectors = new HashSet<InGameSelectorModel>(selectors);
            selectors.Clear();
            
            foreach (InGameSelectorModel selector in defaultLvlSelectors)
            {
                // A selector is kept only if its condition is focusGroup and its argument equals
                // the default levels focus group id from CustomBuildSettings; every other selector
                // is left out of the export.
                if (selector.Condition == InGameSelectorModel.ConditionType.focusGroup &&
                    selector.ConditionArgs == CustomBuildSettings.Instance.defaultLevelsFocusGroupId)
                {
                    selectors.Add(selector);
                }
            }

            // The adaptivity levels file is addressed with a leading underscore, like the other
            // files this exporter writes.
            ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase("_" + DBFileNames.AdaptivityLevels);
            
            try
            {
                // Empties the in-game table before new rows are saved; a failure is logged and the
                // export continues.
                db.ExecuteNonQuery("DELETE FROM inGameModels");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            // Loads in-game data for the chosen levels and kept selectors; the three callbacks
            // report into logsLabel, and success continues in InGameLoaded.
            new InGameModelLoadingController(modelManager, InGameLoaded,
                InGameFailedLoaded,
                InGameLoadingProgress).LoadAllInGameModels(new List<LvlModel>(lvls),  new List<InGameSelectorModel>(selectors));
        }

        private void Awake()
        {
            EditorGEManager ge = (EditorGEManager) ComponentProvider.GetProviderComponent(typeof(EditorGEManager));
            modelManager = (EditorJBGEModelManager) ge.getModelManager();
            serverApi = ge.serverApi;
            
            CopyBundleFromStuffToStreamingAssets();
            InitModelProviders();
        }

        private void CopyBundleFromStuffToStreamingAssets()
        {
            // The path is relative to the process working directory; each file keeps its own name
            // and overwrites any file of that name.
            string[] bundleNames = Directory.GetFiles("./Stuff/EmptyGems/");
            foreach (var bundleName in bundleNames)
            {
                File.Copy(bundleName, Application.streamingAssetsPath + "/"
                                      + Path.GetFileName(bundleName), true);
            }
        }

        private void InGameFailedLoaded()
        {
            logsLabel.text = "inGame models loading error";
        }

        private void InGameLoadingProgress(float progress)
        {
            // Progress is a 0..1 fraction shown as a percentage with two decimals; 0.123456 shows
            // as 12.35%.
            logsLabel.text = "inGame models loading: " + Math.Round(progress * 100, 2) + "%";
        }

        private void InGameLoaded()
        {
            logsLabel.text = "inGame models loading: 100%";
            
            // Models of eight types are taken whole from the manager, while seasons, episodes,
            // levels and selectors come from the selection made in saveModels.
            allModels = new Dictionary<Type, List<object>> {
                {typeof(UDModification), modelManager.getModels(typeof(UDModification)).CastTo()},
                {typeof(ProductModel), modelManager.getModels(typeof(ProductModel)).CastTo()},
                {typeof(ProductPriceModel), modelManager.getModels(typeof(ProductPriceModel)).CastTo()},
                {typeof(ProductModificationLinkModel), modelManager.getModels(typeof(ProductModificationLinkModel)).CastTo()},
                {typeof(ProductInGameCurrencyLinkModel), modelManager.getModels(typeof(ProductInGameCurrencyLinkModel)).CastTo()},
                {typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.StartLvlModificationLinkModel), modelManager.getModels(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.StartLvlModificationLinkModel)).CastTo()},
                {typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.WinLvlModificationLinkModel), modelManager.getModels(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.WinLvlModificationLinkModel)).CastTo()},
                {typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel), modelManager.getModels(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel)).CastTo()},
                {typeof(SeasonModel), seasons.CastTo()},
                {typeof(Assets.Scripts.GEManagerImpl.geModelManager.models.EpisodeModel), episodes.CastTo()},
                {typeof(LvlModel), lvls.CastTo()},
                {typeof(InGameSelectorModel), selectors.CastTo()}
            };
            
            // The previous gems file is deleted from sandbox storage before a provider is created
            // over the same name.
            FileUtils.Delete("_" + DBFileNames.Gems, FileUtils.StorageType.sandbox);

            secondAllModelsProvider = GEModulesFactory.CreateModelSQLiteProvider("_" + DBFileNames.Gems);
            secondAllModelsProvider.OnModelsSavingComplete += OnAllModelsSecondSavingComplete;
            // Completion of this save sets ModelsSaved through OnAllModelsSecondSavingComplete.
            secondAllModelsProvider.BeginSaveModels(allModels, this);
            
            foreach (var selector in selectors)
            {
                // Each name becomes "Name: " plus the level name, an underscore and the old name,
                // so selector "A" on level "L5" becomes "Name: L5_A"; its in-game model takes this
                // name below.
                selector.Name = "Name: " + selector.Level.Name + "_" + selector.Name;
            }

            // A later selector on the same level overwrites an earlier one; only key presence is
            // used.
            Dictionary<int, InGameSelectorModel> levelIdToSelector = new Dictionary<int, InGameSelectorModel>();
            foreach (var selector in selectors)
            {
                levelIdToSelector[selector.LevelId] = selector;
            }

            List<object> lvlInGameModelsToSave = new List<object>();
            foreach (LvlModel lvl in lvls)
            {
                // Levels that have a selector lose their own in-game model; the rest get the
                // level's id and name copied onto it.
                if (levelIdToSelector.ContainsKey(lvl.Id))
                {
                    lvl.InGame = null;
                }
                if (lvl.InGame != null)
                {
                    lvl.InGame.Id = lvl.Id;
                    lvl.InGame.Name = lvl.Name;
                    lvlInGameModelsToSave.Add(lvl.InGame);
                }
            }
            
            // The level step is marked done directly; the null arguments are accepted because the
            // handler checks eArgs before logging.
            onLvlInGameModelsSavingCompletedEvent(null, null);

            List<object> selectorInGameModelsToSave = new List<object>();
            foreach (InGameSelectorModel selector in selectors)
            {
                // Selectors without an in-game model are skipped; the rest pass on the selector's
                // id and name, so rows are keyed by selector id.
                if (selector.InGame != null)
                {
                    selector.InGame.Id = selector.Id;
                    selector.InGame.Name = selector.Name;
                    selectorInGameModelsToSave.Add(selector.InGame);
                }
            }
            
            selectorInGameModelsProvider.OnModelsSavingComplete += onSelectorInGameModelsSavingCompletedEvent;
            // Saved into the inGameModels table set up in InitModelProviders; completion sets
            // AdaptivitySaved.
            selectorInGameModelsProvider.BeginSaveModels(new Dictionary<Type, List<object>>
            {
                {typeof(InGameModel), selectorInGameModelsToSave}
            }, this);

            // A fixed answer with lastMigrationTime 0 goes to the handler, so the gems file's
            // DatabaseInfo ends up holding lastMigration 0 and TimeUpdated is set.
            OnGetLastGemsMigrationTime("{\"lastMigrationTime\":0}", null);
        }
        
        
        private void OnGetLastGemsMigrationTime(string answer, IServerError error)
        {
            UpdateMigrationTime(answer, error, "_" + DBFileNames.Gems);
        }

        private void OnAllModelsSecondSavingComplete(object sender, ModelProvider_ModelsSavingEventArgs eArgs)
        {
            logsLabel1.text = $"all models saving complete! result: {eArgs.savingResult}";
            ModelsSaved = true;
        }

        private void onLvlInGameModelsSavingCompletedEvent(object sender,
            ModelProvider_ModelsSavingEventArgs eArgs)
        {
            if (eArgs != null)
            {
                logsLabel2.text = $"level ingame models saving complete! result: {eArgs.savingResult}";    
            }
            LvlSaved = true;
        }
        
        private void onSelectorInGameModelsSavingCompletedEvent(object sender,
            ModelProvider_ModelsSavingEventArgs eArgs)
        {
            logsLabel3.text = $"adaptivity ingame models saving complete! result: {eArgs.savingResult}";
            AdaptivitySaved = true;
        }
        
        /// <summary>
        /// Same as the gems handler, but it writes to the levels file.
        /// </summary>
        private void OnGetLastMivrationTime(string answer, IServerError error)
        {
            UpdateMigrationTime(answer, error, "_" + DBFileNames.Levels);
        }

        /// <summary>
        /// Every path ends with TimeUpdated set, errors included, so a failed time update does not
        /// hold back the final copy. Messages are appended to logsLabel4, so results for several
        /// files accumulate.
        /// </summary>
        private void UpdateMigrationTime(string answer, IServerError error, string dbName)
        {
            if (error != null)
            {
                logsLabel4.text += dbName + ": Error update last migration time: " + error.Msg;
            }
            else if (string.IsNullOrEmpty(answer))
            {
                logsLabel4.text += dbName + ": Error update last migration time: empty answer";
            }
            else
            {
                var jsonNode = JSON.Parse(answer);
                if (jsonNode == null)
                {
                    logsLabel4.text += dbName + ": Error update last migration time: bad server answer";
                    TimeUpdated = true;
                    return;
                }

                // With the fixed answer from InGameLoaded this gives 0.
                int migrationTime = jsonNode["lastMigrationTime"].AsInt;

                logsLabel4.text += dbName + ":" + migrationTime;

                try
                {
                    ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(dbName);
                    // The table is emptied first so only the inserted row remains; for time 0 the
                    // insert reads INSERT or REPLACE into DatabaseInfo (lastMigration) VALUES (0).
                    db.ExecuteNonQuery(string.Format("DELETE FROM {0} ", "DatabaseInfo"));
                    db.ExecuteNonQuery(string.Format("INSERT or REPLACE into {0} ({1}) VALUES ({2})", "DatabaseInfo", "lastMigration", migrationTime));
                }
                catch (Exception e)
                {
                    TimeUpdated = true;
                    
                    Debug.LogError("migration time updating error");
                    Debug.LogException(e);
                }
            }
            
            TimeUpdated = true;
        }

        /// <summary>
        /// Runs on every flag change. Once all four are true it copies the files and resets each
        /// flag; each reset calls back here, but ModelsSaved is already false by then, so no second
        /// copy starts, and the next export must set all four again.
        /// </summary>
        private void OnBundlePartSaved()
        {
            if (ModelsSaved && LvlSaved && AdaptivitySaved && TimeUpdated)
            {
                CopyBundleToStreamingAssets();

                ModelsSaved = false;
                LvlSaved = false;
                AdaptivitySaved = false;
                TimeUpdated = false;
            }
        }

        private void CopyBundleToStreamingAssets()
        {
            string[] bundleNames = { "_" + DBFileNames.AdaptivityLevels, "_" + DBFileNames.Gems };
            
            // Copies in streaming assets that match the two underscore names are deleted first.
            string[] files = FileUtils.GetFiles(Application.streamingAssetsPath, bundleNames);
            foreach (var file in files)
            {
                File.Delete(file);
            }

            string[] persistentFiles = FileUtils.GetFiles(PersistentDataPathProvider.persistentDataPath, bundleNames);
            foreach (var file in persistentFiles)
            {
                Debug.Log(file);
                try
                {
                    // Substring(1) drops the first character of the file name, so persistent file
                    // "_X" is copied as "X"; a failure on one file is logged and the remaining
                    // files still copy.
                    File.Copy(file, Application.streamingAssetsPath + "/"
                                                                     + Path.GetFileName(file).Substring(1), true);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        private void InitModelProviders()
        {
            secondAllModelsProvider = GEModulesFactory.CreateModelSQLiteProvider("_" + DBFileNames.Gems);

            InGameModel_SQLite_ModelProviderStrategy inGameModelProviderStrategy =
                new InGameModel_SQLite_ModelProviderStrategy();
            // In-game models are stored as JSON in columns id, data and name.
            inGameModelProviderStrategy.init(new InGameModelJsonStrategy(), "id", "data", "name");
            SQLiteModelProviderStrategyWrapper wrappedInGameModelProviderStrategy =
                new SQLiteModelProviderStrategyWrapper();
            // The wrapper maps the InGameModel type name to the inGameModels table, the same table
            // saveModels empties.
            wrappedInGameModelProviderStrategy.startModelTypeNames = new string[] {typeof(InGameModel).FullName};
            wrappedInGameModelProviderStrategy.startTableNames = new string[] {"inGameModels"};
            wrappedInGameModelProviderStrategy.startProviderStrategies =
                new AbstractModelProviderStrategy[] {inGameModelProviderStrategy};
            SQLiteModelProviderStorageDriver inGameModelStorageDriver = new SQLiteModelProviderStorageDriver();
            // The storage driver points at the same underscore-prefixed adaptivity levels file.
            inGameModelStorageDriver.init("_" + DBFileNames.AdaptivityLevels, -2, false);
            selectorInGameModelsProvider =
                new BaseModelProvider(inGameModelStorageDriver, wrappedInGameModelProviderStrategy);
        }
    }
}
