/*
 * Static factory that wires model providers from strategies, storage drivers and positional
 * configuration arrays. Model types are keyed by their FullName strings, and several arrays line
 * up by index: MODEL_TYPE_NAMES pairs with JSON_PATHES and with the SQLite table names in
 * CreateModelSQLiteProvider. The JSON factories feed these arrays to a
 * JsonModelProviderStrategyWrapper. The SQLite factories build a storage driver, wrap strategies
 * in AsyncModelProviderStrategyDecorator, and route the modification and level types to dedicated
 * strategies when those are supplied. CreateSQLiteProvider and CreatePartialSavingSQLiteProvider
 * share the same wiring and differ only in the provider class returned.
 */
using System.Collections.Generic;

using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.Modules.utils.FileUtils;
using Controllers;
using DeepLinks;
using Sales;

public class GEModulesFactory
{
    /// <summary>
    /// Each constant is the type's FullName, so renaming a type or moving it to another namespace
    /// changes its key. The factory loops compare these strings with == to pick dedicated
    /// strategies.
    /// </summary>
    public static readonly string LEVEL_MODEL_TYPE_NAME =
        typeof(LvlModel).FullName;
    public static readonly string EPISODE_MODEL_TYPE_NAME =
        typeof(EpisodeModel).FullName;
    public static readonly string SEASON_MODEL_TYPE_NAME = 
        typeof(SeasonModel).FullName;
    public static readonly string INGAME_SELECTOR_MODEL_TYPE_NAME =
        typeof(InGameSelectorModel).FullName;
    public static readonly string UDMODIFICATION_MODEL_TYPE_NAME =
        typeof(UDModification).FullName;
    public static readonly string CONVERSATION_MODEL_TYPE_NAME =
        typeof(ConversationModel).FullName;
    public static readonly string QUEST_MODEL_TYPE_NAME =
        typeof(QuestModel).FullName;
    public static readonly string TRANSITION_MODEL_TYPE_NAME =
        typeof(Transition).FullName;
    public static readonly string CONVERSATION_LINK_MODEL_TYPE_NAME =
        typeof(ConversationLink).FullName;
    public static readonly string ISO_MODEL_TYPE_NAME =
        typeof(IsoModel).FullName;
    public static readonly string PRODUCT_MODEL_TYPE_NAME =
        typeof(ProductModel).FullName;
    public static readonly string PRODUCT_PRICE_MODEL_TYPE_NAME =
        typeof(ProductPriceModel).FullName;
    public static readonly string PRODUCT_MODIFICATION_LINK_MODEL_TYPE_NAME =
        typeof(ProductModificationLinkModel).FullName;
    public static readonly string PRODUCT_INGAME_CURRENCY_LINK_MODEL_TYPE_NAME =
        typeof(ProductInGameCurrencyLinkModel).FullName;
    public static readonly string START_LVL_MODIFICATION_LINK_MODEL_TYPE_NAME =
        typeof(StartLvlModificationLinkModel).FullName;
    public static readonly string WIN_LVL_MODIFICATION_LINK_MODEL_TYPE_NAME =
        typeof(WinLvlModificationLinkModel).FullName;
    public static readonly string RESOURCE_MODEL_TYPE_NAME =
        typeof(ResourceModel).FullName;
    public static readonly string OFFER_MODEL_TYPE_NAME =
        typeof(OfferModel).FullName;
    public static readonly string DEEPLINK_MODEL_TYPE_NAME =
        typeof(DeepLinkModel).FullName;
    public static readonly string PERSISTENT_PREF_MODEL_TYPE_NAME =
        typeof(PersistentPrefModel).FullName;
    public static readonly string FOCUS_GROUP_MODEL_TYPE_NAME =
        typeof(FocusGroupModel).FullName;
    
    /// <summary>
    /// These are the user-data type names, used by CreateUDSQLiteProvider and paired there with
    /// table names by index.
    /// </summary>
    public static readonly string RESOURCE_USER_DATA_TYPE_NAME =
        typeof(ResourceUserData).FullName;
    public static readonly string LVL_USER_DATA_TYPE_NAME =
        typeof(LvlUserData).FullName;
    public static readonly string EPISODE_USER_DATA_TYPE_NAME =
        typeof(EpisodeUserData).FullName;
    public static readonly string QUEST_MODEL_USER_DATA_TYPE_NAME =
        typeof(QuestModelUserData).FullName;
    public static readonly string ISO_MODEL_USER_DATA_TYPE_NAME =
        typeof(IsoModelUserData).FullName;
    public static readonly string CONVERSATION_MODEL_USER_DATA_TYPE_NAME =
        typeof(ConversationModelUserData).FullName;
    public static readonly string OFFER_USER_DATA_TYPE_NAME =
        typeof(OfferUserData).FullName;
    public static readonly string DEEPLINK_USER_DATA_TYPE_NAME =
        typeof(DeepLinkUserData).FullName;
    public static readonly string PERSISTENT_PREF_USER_DATA_TYPE_NAME =
        typeof(PersistentPrefUserData).FullName;

    /// <summary>
    /// Holds the twelve core model types. Order matters because JSON_PATHES, the SQLite table list
    /// in CreateModelSQLiteProvider and the strategy array in CreateEditorJsonModelProvider all
    /// pair with this array by index.
    /// </summary>
    public static string[] MODEL_TYPE_NAMES = new string[]
    {
        UDMODIFICATION_MODEL_TYPE_NAME,
        PRODUCT_MODEL_TYPE_NAME,
        PRODUCT_PRICE_MODEL_TYPE_NAME,
        PRODUCT_MODIFICATION_LINK_MODEL_TYPE_NAME,
        PRODUCT_INGAME_CURRENCY_LINK_MODEL_TYPE_NAME,
        SEASON_MODEL_TYPE_NAME,
        EPISODE_MODEL_TYPE_NAME,
        LEVEL_MODEL_TYPE_NAME,
        START_LVL_MODIFICATION_LINK_MODEL_TYPE_NAME,
        WIN_LVL_MODIFICATION_LINK_MODEL_TYPE_NAME,
        RESOURCE_MODEL_TYPE_NAME,
        INGAME_SELECTOR_MODEL_TYPE_NAME
    };

    /// <summary>
    /// Holds the same twelve names in the same order as MODEL_TYPE_NAMES. After them come the
    /// conversation, quest, transition, conversation link, iso, offer, deep link and persistent
    /// pref model names, twenty entries in all.
    /// </summary>
    public static string[] ALL_MODEL_TYPE_NAMES = new string[]
    {
        UDMODIFICATION_MODEL_TYPE_NAME,
        PRODUCT_MODEL_TYPE_NAME,
        PRODUCT_PRICE_MODEL_TYPE_NAME,
        PRODUCT_MODIFICATION_LINK_MODEL_TYPE_NAME,
        PRODUCT_INGAME_CURRENCY_LINK_MODEL_TYPE_NAME,
        SEASON_MODEL_TYPE_NAME,
        EPISODE_MODEL_TYPE_NAME,
        LEVEL_MODEL_TYPE_NAME,
        START_LVL_MODIFICATION_LINK_MODEL_TYPE_NAME,
        WIN_LVL_MODIFICATION_LINK_MODEL_TYPE_NAME,
        RESOURCE_MODEL_TYPE_NAME,
        INGAME_SELECTOR_MODEL_TYPE_NAME,
        CONVERSATION_MODEL_TYPE_NAME,
        QUEST_MODEL_TYPE_NAME,
        TRANSITION_MODEL_TYPE_NAME,
        CONVERSATION_LINK_MODEL_TYPE_NAME,
        ISO_MODEL_TYPE_NAME,
        OFFER_MODEL_TYPE_NAME,
        DEEPLINK_MODEL_TYPE_NAME,
        PERSISTENT_PREF_MODEL_TYPE_NAME
    };

    /// <summary>
    /// These JSON keys pair by index with MODEL_TYPE_NAMES. For example, index 0 links the
    /// UDModification type to modifications, and index 11 links InGameSelectorModel to
    /// levelAdaptations.
    /// </summary>
    public static string[] JSON_PATHES = new string[]
    {
        "modifications",
        "products",
        "productPrices",
        "productModifications",
        "ingamePriceModifications",
        "seasons",
        "episodes",
        "levels",
        "startLevelModifications",
        "winLevelModifications",
        "resources",
        "levelAdaptations"
    };
        
    /// <summary>
    /// Each of these provider factories returns a new instance per call, with no configuration
    /// applied here.
    /// </summary>
    public static AbstractModelProvider CreateQuestsDialogueDBModelsProvider()
    {   
        return new QuestModelsProvider();
    }

    public static AbstractModelProvider CreateTransitionModelsProvider()
    {   
        return new TransitionModelProvider();
    }

    public static AbstractModelProvider CreateConversationLinksModelsProvider()
    {   
        return new ConversationLinkModelProvider();
    }

    public static AbstractModelProvider CreateConversationModelsProvider()
    {   
        return new ConversationModelProvider();
    }

    public static AbstractModelProvider CreateIsoModelsProvider()
    {
        return new IsoModelsProvider();
    }

    public static AbstractModelProvider CreateOfferModelsProvider()
    {
        return new OfferModelProvider();
    }

    /// <summary>
    /// Builds a SQLite provider over the DBFileNames.FbOfflineUds file for deep links and
    /// persistent prefs. Types and tables pair by index, so DeepLinkModel maps to DeepLinks and
    /// PersistentPrefModel to PersistentPrefsUD.
    /// </summary>
    public static AbstractModelProvider CreateDeeplinksAndPrefsModelProvider()
    {
        string firstProviderFile = DBFileNames.FbOfflineUds;
        string[] types = new string[]
        {
            typeof(DeepLinkModel).FullName,
            typeof(PersistentPrefModel).FullName,
        };
        string[] tables = new string[]
        {
            "DeepLinks",
            "PersistentPrefsUD"
        };
        bool shouldUpdateDatabase = false;
        // The three migrations are queued in this order and reach the storage driver's init
        // through CreatePartialSavingSQLiteProvider.
        ConditionActionQueue migrations =
            ConditionActionQueue.CreateNotEmptyConditionActionQueue(
                new List<IConditionAction>()
                {
                    new DeepLinkMigrations(
                        -1, 3, DBFileNames.FbOfflineUds,
                        4, false, false
                    ),

                    new PersistentPrefsMigration(
                        -1, 4, DBFileNames.FbOfflineUds,
                        4, false, false
                    ),
                    
                    new PersistentPrefsMigration2(
                        -1, 4, DBFileNames.FbOfflineUds,
                        4, false, false
                    )
                }
            );

        // Only PersistentPrefModel goes in the notSavingTypes list given to the
        // SaveFiltratingModelProvider; DeepLinkModel is not listed.
        return CreatePartialSavingSQLiteProvider(
            firstProviderFile,
            types,
            tables,
            shouldUpdateDatabase,
            migrations,
            new SQLiteModelProviderStrategy(),
            new List<System.Type>() {
                typeof(PersistentPrefModel)
            }
        );
    }

    /// <summary>
    /// Init receives the map from model type to provider exactly as passed in.
    /// </summary>
    public static AbstractModelProvider CreateCompositeModelProvider(
        Dictionary<System.Type, AbstractModelProvider> providers
    )
    {
        CompositeModelProvider providerToReturn = new CompositeModelProvider();
        
        providerToReturn.Init(providers);

        return providerToReturn;
    }
    
    /// <summary>
    /// Editor variant built from MODEL_TYPE_NAMES plus the focus group type, giving 13 names, 13
    /// strategies and 13 JSON paths that pair by index. Unlike CreateJsonModelProvider, it wraps no
    /// strategy in an async decorator.
    /// </summary>
    public static BaseModelProvider CreateEditorJsonModelProvider(AbstractModelProviderStorageDriver driver) {
        UDModification_Json_ModelProviderStrategy mod =
            new UDModification_Json_ModelProviderStrategy();
        GEModelJsonModelProviderStrategy common =
            new GEModelJsonModelProviderStrategy();
        Season_Server_ModelProviderStrategy seasonPack =
            new Season_Server_ModelProviderStrategy();
        Episode_Server_ModelProviderStrategy episodePack =
            new Episode_Server_ModelProviderStrategy();
        Lvl_Server_ModelProviderStrategy levelPack =
            new Lvl_Server_ModelProviderStrategy();
        // The level and in-game selector strategies each get a separate InGameModelJsonStrategy
        // instance assigned to _inGameJsonStrategy.
        levelPack._inGameJsonStrategy = new InGameModelJsonStrategy();
        InGameSelector_Server_ModelProviderStrategy inGameSelector =
            new InGameSelector_Server_ModelProviderStrategy();
        inGameSelector._inGameJsonStrategy = new InGameModelJsonStrategy();

        JsonModelProviderStrategyWrapper wrapper =
            new JsonModelProviderStrategyWrapper();

        List<string> modelTypeNamesList = new List<string>(
            MODEL_TYPE_NAMES
        );
        modelTypeNamesList.Add(FOCUS_GROUP_MODEL_TYPE_NAME);
        wrapper.startModelTypeNames = modelTypeNamesList.ToArray();
        // Positions match startModelTypeNames. mod takes modifications, and seasonPack,
        // episodePack and levelPack take the season, episode and level entries. inGameSelector
        // takes InGameSelectorModel at index 11, and common covers every other index, including
        // focus groups at index 12.
        wrapper.startProviderStrategies = 
            new AbstractModelProviderStrategy[] {
                mod, common, common,  common,
                common, seasonPack, episodePack, levelPack,
                common, common, common, inGameSelector, common
        };
        // focusGroups is appended last so it lines up with FOCUS_GROUP_MODEL_TYPE_NAME, which was
        // appended at the same position above.
        List<string> jsonPathesList = new List<string>(JSON_PATHES);
        jsonPathesList.Add("focusGroups");
        wrapper.startJsonPathes = jsonPathesList.ToArray();
        wrapper.startJsonIsArray = new bool[] {
            true, true, true,  true,
            true, true, true, true,
            true, true, true, true, true, true, true
        };

        return new BaseModelProvider(driver, wrapper);
    }

    /// <summary>
    /// Runtime JSON provider that uses MODEL_TYPE_NAMES and JSON_PATHES unchanged, with every
    /// strategy wrapped in an AsyncModelProviderStrategyDecorator.
    /// </summary>
    public static BaseModelProvider CreateJsonModelProvider(AbstractModelProviderStorageDriver driver)
    {
        GEModelJsonModelProviderStrategy provStrategy = new GEModelJsonModelProviderStrategy();
        AsyncModelProviderStrategyDecorator asyncStrategyCommon = new AsyncModelProviderStrategyDecorator();
        asyncStrategyCommon.decoratedStrategy = provStrategy;

        UDModification_Json_ModelProviderStrategy udModProvStrategy =
            new UDModification_Json_ModelProviderStrategy();

        LvlJsonModelProviderStrategy lvlModelStrategy =
            new LvlJsonModelProviderStrategy();
        AsyncModelProviderStrategyDecorator asyncLvlModelStrategy =
            new AsyncModelProviderStrategyDecorator();
        asyncLvlModelStrategy.decoratedStrategy = lvlModelStrategy;

        AsyncModelProviderStrategyDecorator asyncUDModProvStrategy =
            new AsyncModelProviderStrategyDecorator();
        asyncUDModProvStrategy.decoratedStrategy = udModProvStrategy;

        // Strategies are chosen by name rather than by index, so reordering MODEL_TYPE_NAMES keeps
        // modifications and levels on their dedicated strategies. Every other type shares the
        // single asyncStrategyCommon instance.
        AbstractModelProviderStrategy[] strategies = 
            new AbstractModelProviderStrategy[MODEL_TYPE_NAMES.Length];
        for (int i = 0; i < MODEL_TYPE_NAMES.Length; i++) {
            if (MODEL_TYPE_NAMES[i] == UDMODIFICATION_MODEL_TYPE_NAME)
            {
                strategies[i] = asyncUDModProvStrategy;
            } else if (MODEL_TYPE_NAMES[i] == LEVEL_MODEL_TYPE_NAME) {
                strategies[i] = asyncLvlModelStrategy;
            } else {
                strategies[i] = asyncStrategyCommon;
            }
        }
        
        JsonModelProviderStrategyWrapper strategyProvider =
            new JsonModelProviderStrategyWrapper();
        strategyProvider.startModelTypeNames = MODEL_TYPE_NAMES;
        strategyProvider.startProviderStrategies = strategies;
        strategyProvider.startJsonPathes = JSON_PATHES;
        strategyProvider.startJsonIsArray = new bool[] {
            true, true, true, true, true, true, true, true, true, true, true, true, true, true
        };

        return new BaseModelProvider(driver, strategyProvider);
    }

    /**
        Creates simple SQLite model provider with sets of MODEL_TYPE_NAMES.
        Uses SQLite default driver and default SQLite data provider strategy.
        In case if modifications should be loaded from other db/strategy - create your own factory method.
    **/
    public static BaseModelProvider CreateModelSQLiteProvider(
        string db,
        ConditionActionQueue migrations = null,
        int version = -1
    ) {
        // The modification and level strategies are passed as overrides; CreateSQLiteProvider uses
        // sqliteStrategy for every other type.
        SQLiteModelProviderStrategy sqliteStrategy =
            new SQLiteModelProviderStrategy();
        UDModificationSQliteStrategy udModSQLiteStrategy =
            new UDModificationSQliteStrategy();
        LvlModelSQliteStrategy lvlModSQLiteStrategy =
            new LvlModelSQliteStrategy();
        // The table names pair by index with MODEL_TYPE_NAMES; for example, products goes with
        // ProductModel and level_adaptations with InGameSelectorModel. shouldUpdate is true for
        // this database.
        return CreateSQLiteProvider(
            db,
            MODEL_TYPE_NAMES,
            new string[] {
                "modifications", "products", "product_prices",
                "product_modifications", "product_ingame_prices",
                "seasons", "episodes", "levels",
                "start_level_modifications", "win_level_modifications",
                "resources", "level_adaptations"
            }, true, migrations, sqliteStrategy, udModSQLiteStrategy, lvlModSQLiteStrategy, version
        );
    }

    /**
        Creates simple SQLite UD model provider with sets of user data type names.
        Uses SQLite driver and default SQLite data provider strategy.
    **/
    public static BaseModelProvider CreateUDSQLiteProvider(
        string db,
        ConditionActionQueue migrations
    ) {
        // Sets the database file's version to -1 before the driver is initialised, and that driver
        // then also gets the default version of -1 from CreateSQLiteProvider.
        FileUtils.SetFileVersion(db, -1, true);
        GEUserDataSQLiteModelProviderStrategy sqliteStrategy =
            new GEUserDataSQLiteModelProviderStrategy();
        // This factory sets _isInitGEUDFielOnLoad to true on the strategy; the other factories
        // here do not set it.
        sqliteStrategy._isInitGEUDFielOnLoad = true;
        // Nine user-data type names pair by index with nine tables, for example LvlUserData with
        // lvls. shouldUpdate is false, and no dedicated modification or level strategy is given.
        return CreateSQLiteProvider(
            db,
            new string[] {
                RESOURCE_USER_DATA_TYPE_NAME, LVL_USER_DATA_TYPE_NAME,
                EPISODE_USER_DATA_TYPE_NAME,
                QUEST_MODEL_USER_DATA_TYPE_NAME,
                ISO_MODEL_USER_DATA_TYPE_NAME,
                CONVERSATION_MODEL_USER_DATA_TYPE_NAME,
                OFFER_USER_DATA_TYPE_NAME,
                DEEPLINK_USER_DATA_TYPE_NAME,
                PERSISTENT_PREF_USER_DATA_TYPE_NAME
            },
            new string[] {
                "resources", "lvls", "episodes",
                "quests", "isoObjects", "conversations",
                "offers", "DeepLinksUD", "PersistentPrefsUD"
            }, false, migrations, sqliteStrategy
        );
    }

    /// <summary>
    /// Initialises the SQLite driver with db, version, shouldUpdate and migrations, then assigns
    /// one strategy per entry of types. An entry equal to UDMODIFICATION_MODEL_TYPE_NAME or
    /// LEVEL_MODEL_TYPE_NAME gets its own async decorator only when the matching optional strategy
    /// is non-null. Every other entry, and those two when no override is given, share one decorator
    /// around strategy.
    /// </summary>
    public static BaseModelProvider CreateSQLiteProvider(
        string db, string[] types, string[] tables, bool shouldUpdate,
        ConditionActionQueue migrations,
        AbstractModelProviderStrategy strategy,
        AbstractModelProviderStrategy udModificationStrategy = null,
        AbstractModelProviderStrategy lvlModelStrategy = null,
        int version = -1
    ) {
        SQLiteModelProviderStorageDriver driver =
            new SQLiteModelProviderStorageDriver();
        driver.init(db, version, shouldUpdate, migrations);
        AsyncModelProviderStrategyDecorator asyncStrategyCommon =
            new AsyncModelProviderStrategyDecorator();
        asyncStrategyCommon.decoratedStrategy = strategy;

        SQLiteModelProviderStrategyWrapper strategyWrapper =
            new SQLiteModelProviderStrategyWrapper();
        strategyWrapper.startModelTypeNames = types;
        strategyWrapper.startProviderStrategies =
            new AbstractModelProviderStrategy[strategyWrapper.startModelTypeNames.Length];

        for (int i = 0; i < strategyWrapper.startModelTypeNames.Length; i++)
        {
            if (strategyWrapper.startModelTypeNames[i] == UDMODIFICATION_MODEL_TYPE_NAME
                && udModificationStrategy != null
            ) {
                AsyncModelProviderStrategyDecorator asyncStrategyUDMod =
                    new AsyncModelProviderStrategyDecorator();
                asyncStrategyUDMod.decoratedStrategy = udModificationStrategy;
                strategyWrapper.startProviderStrategies[i] = asyncStrategyUDMod;
            }
            else if (strategyWrapper.startModelTypeNames[i] == LEVEL_MODEL_TYPE_NAME
                && lvlModelStrategy != null
            )
            {
                AsyncModelProviderStrategyDecorator asyncStrategyLvl =
                    new AsyncModelProviderStrategyDecorator();
                asyncStrategyLvl.decoratedStrategy = lvlModelStrategy;
                strategyWrapper.startProviderStrategies[i] = asyncStrategyLvl;
            }
            else
            {
                strategyWrapper.startProviderStrategies[i] = asyncStrategyCommon;
            }
        }
        
        // tables is stored without checking its length against types; the callers here pass arrays
        // that pair by index.
        strategyWrapper.startTableNames = tables;

        return new BaseModelProvider(driver, strategyWrapper);
    }

    /// <summary>
    /// Uses the same driver and per-type strategy wiring as CreateSQLiteProvider.
    /// </summary>
    public static BaseModelProvider CreatePartialSavingSQLiteProvider(
        string db, string[] types, string[] tables, bool shouldUpdate,
        ConditionActionQueue migrations,
        AbstractModelProviderStrategy strategy,
        List<System.Type> notSavingTypes,
        AbstractModelProviderStrategy udModificationStrategy = null,
        AbstractModelProviderStrategy lvlModelStrategy = null,
        int version = -1
    ) {
        SQLiteModelProviderStorageDriver driver =
            new SQLiteModelProviderStorageDriver();
        driver.init(db, version, shouldUpdate, migrations);
        AsyncModelProviderStrategyDecorator asyncStrategyCommon =
            new AsyncModelProviderStrategyDecorator();
        asyncStrategyCommon.decoratedStrategy = strategy;

        SQLiteModelProviderStrategyWrapper strategyWrapper =
            new SQLiteModelProviderStrategyWrapper();
        strategyWrapper.startModelTypeNames = types;
        strategyWrapper.startProviderStrategies =
            new AbstractModelProviderStrategy[strategyWrapper.startModelTypeNames.Length];

        for (int i = 0; i < strategyWrapper.startModelTypeNames.Length; i++)
        {
            if (strategyWrapper.startModelTypeNames[i] == UDMODIFICATION_MODEL_TYPE_NAME
                && udModificationStrategy != null
            ) {
                AsyncModelProviderStrategyDecorator asyncStrategyUDMod =
                    new AsyncModelProviderStrategyDecorator();
                asyncStrategyUDMod.decoratedStrategy = udModificationStrategy;
                strategyWrapper.startProviderStrategies[i] = asyncStrategyUDMod;
            }
            else if (strategyWrapper.startModelTypeNames[i] == LEVEL_MODEL_TYPE_NAME
                && lvlModelStrategy != null
            )
            {
                AsyncModelProviderStrategyDecorator asyncStrategyLvl =
                    new AsyncModelProviderStrategyDecorator();
                asyncStrategyLvl.decoratedStrategy = lvlModelStrategy;
                strategyWrapper.startProviderStrategies[i] = asyncStrategyLvl;
            }
            else
            {
                strategyWrapper.startProviderStrategies[i] = asyncStrategyCommon;
            }
        }
        
        strategyWrapper.startTableNames = tables;

        // Unlike CreateSQLiteProvider, this returns a SaveFiltratingModelProvider that also
        // receives notSavingTypes.
        return new SaveFiltratingModelProvider(driver, strategyWrapper, notSavingTypes);
    }
}
