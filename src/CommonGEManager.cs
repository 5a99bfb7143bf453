/*
 * Builds and loads the model and user-data managers. init creates a file-backed JSON provider for
 * the general models and a SQLite-backed provider for adaptivity level models, and wires both into
 * a CommonGEModelManager. It then creates a user-data manager on a SQLite provider with a
 * migration queue and keeps it in syncableUDManager. Load starts a coroutine that resets the
 * current managers, waits one frame, installs that user-data manager as the active one and calls
 * beginLoad, so init must run before Load. Virtual version properties and factory methods let
 * subclasses change file versions, manager types and migrations.
 */
using System.Collections;
using System.Collections.Generic;
using Controllers;
using UnityEngine;

using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.inGame;

using GEM;


/**
 *Класс, реализующий интерфейс AbstractGEManager
 */
public class CommonGEManager : BaseGEManager
{

	/// <summary>
	/// This serialized field is overwritten by init with the manager it creates, so any value
	/// assigned in the Inspector is replaced.
	/// </summary>
	[Header("SocialNetwork context settings")]
	[SerializeField]
	private AbstractGEUserDataManager syncableUDManager;

	/// <summary>
	/// Virtual so that subclasses can return a different server address.
	/// </summary>
	public virtual string WebGLServerUrl
	{
		get { return "http://webgl-server.example"; }
	}

	public AbstractGEUserDataManager SyncableUDManager
	{
		get { return syncableUDManager; }
	}

	/// <summary>
	/// Passed with "gems.txt" to the storage driver created in CreateAllModelProvider.
	/// </summary>
	protected virtual int GEMS_VERSION
	{
		get { return 30; }
	}

	protected virtual int LVLS_VERSION
	{
		get { return 28; }
	}

	protected virtual int QUESTS_VERSION
	{
		get { return 0; }
	}

	protected virtual int ADAPTIVITY_LVLS_VERSION
	{
		// Passed to the SQLite storage driver for the adaptivity levels database.
		get { return 22; }
	}

	protected virtual int OFFERS_VERSION
	{
		get { return 1; }
	}

	// ----------------------------------
	// ------ override interface --------
	// ----------------------------------


	public override void init()
	{
		base.init();
		
		AbstractModelProvider geModelProvider = CreateAllModelProvider();
		// The in-game strategy is given a JSON strategy and the strings "id", "data" and "name";
		// the wrapper below uses it for InGameModel rows.
		InGameModel_SQLite_ModelProviderStrategy inGameStrategy = new InGameModel_SQLite_ModelProviderStrategy();
		inGameStrategy.init
		(
			new InGameModelJsonStrategy(),
			"id",
			"data",
			"name"
		);

		// The three start arrays are matched by index: InGameModel is stored in the "inGameModels"
		// table and handled by inGameStrategy, so the arrays must keep equal length and order.
		SQLiteModelProviderStrategyWrapper geModelProvider_SQLite_wrapper = new SQLiteModelProviderStrategyWrapper();
		geModelProvider_SQLite_wrapper.startModelTypeNames = new string[] {typeof(InGameModel).FullName};
		geModelProvider_SQLite_wrapper.startTableNames = new string[] {"inGameModels"};
		geModelProvider_SQLite_wrapper.startProviderStrategies = new AbstractModelProviderStrategy[] {inGameStrategy};

		SQLiteModelProviderStorageDriver adaptivityLvlsStorageDriver = new SQLiteModelProviderStorageDriver();
		adaptivityLvlsStorageDriver.init(DBFileNames.AdaptivityLevels, ADAPTIVITY_LVLS_VERSION, false);
		FileModelProviderStorageDriver offersStorageDriver = new FileModelProviderStorageDriver();
		offersStorageDriver.init(DBFileNames.OffersJson, OFFERS_VERSION, false);

		// Adaptivity models are served from their own database through the SQLite wrapper,
		// separate from the general provider set just below.
		BaseModelProvider adaptivityModelProvider = new BaseModelProvider(adaptivityLvlsStorageDriver,
		                                                                 geModelProvider_SQLite_wrapper);
		
		// The cast requires any CreateModelManager override to return a CommonGEModelManager or a
		// subclass of it.
		CommonGEModelManager geModelManager = (CommonGEModelManager)CreateModelManager();
		geModelManager.init(GEModulesFactory.ALL_MODEL_TYPE_NAMES, true, "wheel_of_fortune", true, false);
		geModelManager.setModelProvider(geModelProvider);
		geModelManager.SetAdaptivityInGameModelProvider(adaptivityModelProvider);
		geModelManager.SetResourceNamesToBonusResourceNames(CreateResourceNamesToBonusResourceNamesMap());

		// The model manager is registered here, and the user-data manager built below is also
		// initialized with this same instance.
		setModelManager(geModelManager);
		
		BaseModelProvider userDataGameModelProvider = GEModulesFactory.CreateUDSQLiteProvider(
			DBFileNames.FbOfflineUds,
			ConditionActionQueue.CreateNotEmptyConditionActionQueue(GetUDMigrations())
		);
		
		QUAVATRAUserDataManger geUserDataManager = CreateUserDataManager();
		geUserDataManager.LocalModelProvider = userDataGameModelProvider;
		// Both arrays list the same nine kinds in the same order, with core model type names first
		// and the matching user-data type names second.
		geUserDataManager.Init
		(
			//use all core model names first
			new[]{ GEModulesFactory.EPISODE_MODEL_TYPE_NAME,
				GEModulesFactory.LEVEL_MODEL_TYPE_NAME,
				GEModulesFactory.RESOURCE_MODEL_TYPE_NAME,
				GEModulesFactory.QUEST_MODEL_TYPE_NAME,
				GEModulesFactory.ISO_MODEL_TYPE_NAME,
				GEModulesFactory.CONVERSATION_MODEL_TYPE_NAME,
				GEModulesFactory.OFFER_MODEL_TYPE_NAME,
				GEModulesFactory.DEEPLINK_MODEL_TYPE_NAME,
				GEModulesFactory.PERSISTENT_PREF_MODEL_TYPE_NAME
			},
			//then UD manager data model names
			new[]{ GEModulesFactory.EPISODE_USER_DATA_TYPE_NAME,
				GEModulesFactory.LVL_USER_DATA_TYPE_NAME,
				GEModulesFactory.RESOURCE_USER_DATA_TYPE_NAME,
				GEModulesFactory.QUEST_MODEL_USER_DATA_TYPE_NAME,
				GEModulesFactory.ISO_MODEL_USER_DATA_TYPE_NAME,
				GEModulesFactory.CONVERSATION_MODEL_USER_DATA_TYPE_NAME,
				GEModulesFactory.OFFER_USER_DATA_TYPE_NAME,
				GEModulesFactory.DEEPLINK_USER_DATA_TYPE_NAME,
				GEModulesFactory.PERSISTENT_PREF_USER_DATA_TYPE_NAME
			}
		);
		// Storing the created manager here is what DoLoad later installs through
		// SyncableUDManager.
		syncableUDManager = geUserDataManager;
		// - network sync listeners
		syncableUDManager.init(geModelManager);
	}

	public override void Load( string socialNetworkTag = null )
	{
		// A null tag is logged as "DEFAULT"; loading itself is deferred to the DoLoad coroutine.
		DebugConsole.Log(string.Format("GEM: loading for {0}", socialNetworkTag ?? "DEFAULT"));
		StartCoroutine(DoLoad());
	}


	public override void ReloadUserData()
	{
		// Only the user-data load is restarted; models are not reset as they are in DoLoad.
		beginLoadGEUserDataManager();
	}
	// ------------------------------
	// ------------------------------
	// ------------------------------

	private IEnumerator DoLoad()
	{
		// Clears the models of whichever managers are installed; on the first load these may still
		// be null, which Reset skips.
		Reset();

		// Waits one frame between the reset and installing the user-data manager.
		yield return null;

		setUserDataManager(SyncableUDManager);

		beginLoad();
	}


	private void Reset()
	{
		AbstractGEUserDataManager geUserDataManager = getUserDataManager();
		if (geUserDataManager != null)
		{
			geUserDataManager.resetGEUserDataModels();
		}

		AbstractGEModelManager geModelManager = getModelManager();
		if (geModelManager != null)
		{
			geModelManager.resetGEModels();
		}
	}

	/// <summary>
	/// Override to supply user-data migrations for the queue created in init.
	/// </summary>
	protected virtual List<IConditionAction> GetUDMigrations()
	{
		return null;
	}


	protected virtual AbstractGEModelManager CreateModelManager()
	{
		return new CommonGEModelManager();
	}


	protected virtual QUAVATRAUserDataManger CreateUserDataManager()
	{
		return new QUAVATRAUserDataManger();
	}

	protected virtual AbstractModelProvider CreateAllModelProvider()
	{
		var storageDriver = new FileModelProviderStorageDriver();
		// The general models are read from "gems.txt", versioned by GEMS_VERSION.
		storageDriver.init("gems.txt", GEMS_VERSION, false);
		return GEModulesFactory.CreateJsonModelProvider(storageDriver);
	}
}
