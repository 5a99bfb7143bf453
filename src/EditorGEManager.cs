/*
 * Sets up where the level editor loads and saves its models. Depending on apiSettings, this is
 * local SQLite files or a server API. init builds one provider for the general models and a
 * separate one for in-game models, then wires both into an EditorJBGEModelManager.
 * SaveChangedModels either saves in-game models through the local provider or hands everything to
 * a GEModelsServerSaver. Both paths report back through one stored callback: an empty string on
 * success, otherwise an error text. User data loading is skipped, and local setups get a default
 * focus group after loading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Match3Editor.ServerApi;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Loader;
using Assets.scripts.inGame;

public class EditorGEManager : BaseGEManager
{
    /// <summary>
    /// Decides which storage branch init and SaveChangedModels take, so it must be set, for example
    /// through SetServerApiSettings, before init runs.
    /// </summary>
    public ServerApiSettings apiSettings;

    public ServerApiSettings.Game currentGame;

    /// <summary>
    /// Assigned only in the server branch of init. The in-game storage driver and the server saver
    /// both use this same instance.
    /// </summary>
    public BaseServerApi serverApi;

    /// <summary>
    /// These are taken from allModelProvider by type name in init and given to the server saver as
    /// the strategy for each type.
    /// </summary>
    public AbstractModelProviderStrategy lvlModelStrategy;
    public AbstractModelProviderStrategy episodeModelStrategy;
    public AbstractModelProviderStrategy seasonModelStrategy;

    public AbstractModelProviderStrategy inGameSelectorStrategy;
    /// <summary>
    /// A separate SQLite strategy for in-game models, used only as the SQLite-side strategy for
    /// InGameModel in the server save.
    /// </summary>
    public AbstractModelProviderStrategy inGameSqliteStrategy;

    /// <summary>
    /// allModelProvider serves levels, episodes, seasons and selectors. inGameModelProvider serves
    /// only InGameModel data.
    /// </summary>
    private BaseModelProvider allModelProvider;
    private BaseModelProvider inGameModelProvider;

    /// <summary>
    /// Only the latest callback is kept, so a second save started before the first finishes
    /// replaces where the first one's result goes.
    /// </summary>
    private Action<string> modelsSavedCallback;

    /// <summary>
    /// Nothing is loaded for user data; loading is reported as successful straight away.
    /// </summary>
    protected override void beginLoadGEUserDataManager()
    {
        onSuccessLoading();
    }

    public override void init()
    {
        base.init();
        if (apiSettings.IsLocalStorage())
        {
            // Local mode reads all general models from the Gems SQLite file.
            allModelProvider = GEModulesFactory.CreateModelSQLiteProvider(DBFileNames.Gems);
        }
        else
        {
            // Server mode creates a new BaseServerApi with the current settings inside the storage
            // driver and keeps a reference to it in serverApi.
            AbstractModelProviderStorageDriver storageServerApi = new Match3Editor.AllGEModels_Server_StorageDriver();
            ((Match3Editor.AllGEModels_Server_StorageDriver)storageServerApi)._serverApi = new BaseServerApi();
            ((Match3Editor.AllGEModels_Server_StorageDriver)storageServerApi)._serverApi.settings = apiSettings;
            serverApi = ((Match3Editor.AllGEModels_Server_StorageDriver)storageServerApi)._serverApi;
            allModelProvider = GEModulesFactory.CreateEditorJsonModelProvider(storageServerApi);
        }

        lvlModelStrategy = allModelProvider.GetStrategyForType(GEModulesFactory.LEVEL_MODEL_TYPE_NAME);
        episodeModelStrategy = allModelProvider.GetStrategyForType(GEModulesFactory.EPISODE_MODEL_TYPE_NAME);
        seasonModelStrategy = allModelProvider.GetStrategyForType(GEModulesFactory.SEASON_MODEL_TYPE_NAME);

        inGameSelectorStrategy = allModelProvider.GetStrategyForType(GEModulesFactory.INGAME_SELECTOR_MODEL_TYPE_NAME);
        // Configured with the id, data and name columns, the same way as the local in-game
        // strategy below.
        InGameModel_SQLite_ModelProviderStrategy inGameProviderStrategySQlite = new InGameModel_SQLite_ModelProviderStrategy();
        inGameProviderStrategySQlite.init(new Assets.scripts.inGame.InGameModelJsonStrategy(), "id", "data", "name");
        inGameSqliteStrategy = inGameProviderStrategySQlite;

        // Local in-game models live in their own SQLite file, AdaptivityLevels, in the
        // inGameModels table.
        if (apiSettings.IsLocalStorage())
        {
            SQLiteModelProviderStorageDriver storageSQLite = new SQLiteModelProviderStorageDriver();
            storageSQLite.init(DBFileNames.AdaptivityLevels, -1, false);
            AbstractModelProviderStrategy[] modelProvidersForStorageSQLite = new AbstractModelProviderStrategy[1];
            InGameModel_SQLite_ModelProviderStrategy inGameProviderStrategy = new InGameModel_SQLite_ModelProviderStrategy();
            inGameProviderStrategy.init(new Assets.scripts.inGame.InGameModelJsonStrategy(), "id", "data", "name");
            modelProvidersForStorageSQLite[0] = inGameProviderStrategy;

            SQLiteModelProviderStrategyWrapper strategyinGameSQLite = new SQLiteModelProviderStrategyWrapper();
            strategyinGameSQLite.startModelTypeNames = new string[] { typeof(Assets.scripts.inGame.InGameModel).FullName };
            strategyinGameSQLite.startTableNames = new string[] { "inGameModels" };
            strategyinGameSQLite.startProviderStrategies = modelProvidersForStorageSQLite;
            inGameModelProvider = new BaseModelProvider(storageSQLite, strategyinGameSQLite);
        }
        else
        {
            // Server in-game models are read from the "ingame_data" JSON path as a single object
            // rather than an array, through a driver that shares serverApi.
            JsonModelProviderStrategyWrapper strategyinGameJson = new JsonModelProviderStrategyWrapper();

            strategyinGameJson.startModelTypeNames = new string[] { typeof(Assets.scripts.inGame.InGameModel).FullName };
            strategyinGameJson.startProviderStrategies = new AbstractModelProviderStrategy[] { new Assets.scripts.inGame.InGameModelJsonStrategy() };
            strategyinGameJson.startJsonPathes = new string[] { "ingame_data" };
            strategyinGameJson.startJsonIsArray = new bool[] { false };

            var storageFile = new Match3Editor.InGameModel_Server_StorageDriver() { _serverApi = serverApi, };

            inGameModelProvider = new BaseModelProvider(storageFile, strategyinGameJson);
        }

        // The manager is assigned to geModelManager before it is configured. The same in-game
        // provider is registered both as the in-game provider and as the adaptivity provider.
        EditorJBGEModelManager editorModelManager = new EditorJBGEModelManager();
        this.geModelManager = editorModelManager;
        editorModelManager.init(allModelProvider.strategyWrapper.ModelTypeNames, false, "wheel_of_fortune", false, true);
        editorModelManager.setModelProvider(allModelProvider);
        editorModelManager.SetInGameModelProvider(inGameModelProvider);
        editorModelManager.SetAdaptivityInGameModelProvider(inGameModelProvider);
        editorModelManager.SetResourceNamesToBonusResourceNames(CreateResourceNamesToBonusResourceNamesMap());
    }

    internal void SetServerApiSettings(ServerApiSettings serverSettings)
    {
        this.apiSettings = serverSettings;
    }

    /// <summary>
    /// Requires init to have run, because both branches use the providers, strategies and
    /// geModelManager it sets up.
    /// </summary>
    public void SaveChangedModels(Action<string> OnModelsSaved)
    {
        this.modelsSavedCallback = OnModelsSaved;
        var editorModelManager = (EditorJBGEModelManager)this.geModelManager;
        if (apiSettings.IsLocalStorage())
        {
            var inGames = new List<object>();
            foreach (GEModel model in editorModelManager.getModels(typeof(LvlModel)))
            {
                LvlModel lvl = model as LvlModel;
                if (lvl.InGame != null)
                {
                    // Each level's Id and Name are copied onto its in-game model so the saved row
                    // is keyed by the level. Levels without an in-game model are skipped.
                    lvl.InGame.Id = lvl.Id;
                    lvl.InGame.Name = lvl.Name;
                    inGames.Add(lvl.InGame);
                }
            }
            foreach (GEModel model in editorModelManager.getModels(typeof(InGameSelectorModel)))
            {
                // Selectors are handled the same way, and their in-game models go into the same
                // save list as the levels'.
                InGameSelectorModel insel = model as InGameSelectorModel;
                if (insel.InGame != null)
                {
                    insel.InGame.Id = insel.Id;
                    insel.InGame.Name = insel.Name;
                    inGames.Add(insel.InGame);
                }
            }
            // The handler is removed before it is added, so each save runs it once with the
            // latest callback.
            this.inGameModelProvider.OnModelsSavingComplete -= OnInGamesSaved;
            this.inGameModelProvider.OnModelsSavingComplete += OnInGamesSaved;
            this.inGameModelProvider.BeginSaveModels(
                new Dictionary<Type, List<object>>() { { typeof(InGameModel), inGames } }, this);
            // The local save ends here, and the callback fires later from OnInGamesSaved.
            return;
        }
        else
        {
            var editor = this.geModelManager as EditorJBGEModelManager;
            // The saver gets the server strategy for each editable type, the shared serverApi, and
            // SQLite strategies for levels and in-game models.
            var saver = new GEModelsServerSaver(editor, new Dictionary<Type, AbstractModelProviderStrategy>()
                {
                    { typeof(Assets.Scripts.GEManagerImpl.geModelManager.models.SeasonModel), this.seasonModelStrategy },
                    { typeof(Assets.Scripts.GEManagerImpl.geModelManager.models.EpisodeModel), this.episodeModelStrategy },
                    { typeof(LvlModel), this.lvlModelStrategy },
                    { typeof(InGameSelectorModel), this.inGameSelectorStrategy },
                },
                this.serverApi, new Dictionary<Type, AbstractModelProviderStrategy>()
                {
                    { typeof(LvlModel), new LvlModelSQliteStrategy() },
                    { typeof(InGameModel), this.inGameSqliteStrategy },
                });
            // A new saver, and a new subscription, is made for each call.
            saver.savingCompleteEvent += this.OnSavingComplete;
            saver.Save();
        }
    }

    private void OnInGamesSaved(object sender, ModelProvider_ModelsSavingEventArgs e)
    {
        // Only a success result maps to the empty string; every other result is reported as
        // "fail".
        if(e.savingResult == ModelProvider_ModelsSavingEventArgs.SavingResult.success)
        {
            this.modelsSavedCallback("");
        } else
        {
            this.modelsSavedCallback("fail");
        }
    }

    private void OnSavingComplete(GEModelsServerSaver saver, string errorMsg)
    {
        // The saver's error text is passed through unchanged, so an empty text means success only
        // if the saver reports it that way.
        this.modelsSavedCallback(errorMsg);
    }

    protected override void onSuccessLoading()
    {
        // In local mode a focus group with id 1 named "default" is added before the base loading
        // finishes.
        if (this.apiSettings.IsLocalStorage())
        {
            var focusGroup = new FocusGroupModel(1, "default");
            this.geModelManager.AddOrUpdateModels(typeof(FocusGroupModel), new List<object>{ focusGroup });
        }
        base.onSuccessLoading();
    }
}
