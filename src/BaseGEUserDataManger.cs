/*
 * Keeps a user-data object on each game model, applies modifications to that data, and saves
 * changed data through a local model provider while handing syncable modifications to a sync
 * controller. Init or the serialized fields supply two parallel type-name lists; init turns them
 * into a model-type to user-data-type map. load then attaches fresh user data to the models and
 * starts provider loading. Applied modifications are applied under a lock, and each user data they
 * touch goes into changedModelsCache. PrepareModelsForSync empties that cache into a save batch.
 * isSyncing lets only one local save run at a time, and syncRequest remembers requests made during
 * a save so that another save follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.Linq;
using Assets;
using Assets.modules.utils;
using Assets.Modules.utils;
using Assets.Scripts;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UserDataSync;

/// <summary>
/// базовая реализация IGEUserDataManager
/// </summary>
public abstract class BaseGEUserDataManger : AbstractGEUserDataManager
{
	/// <summary>
	/// Set by load and cleared on successful load or by reset; while set, apply calls are deferred
	/// to a coroutine and check calls throw.
	/// </summary>
	private bool isLoading;
	protected bool isSyncing;
	
	protected bool isServerSyncInProgress;
	/// <summary>
	/// Set by PutSyncRequest and cleared when a save starts; if it is set again before that save
	/// completes, OnSyncCompleted starts another save.
	/// </summary>
	private bool syncRequest;
	/// <summary>
	/// Max ids received with server modifications, held until the server-sync save finishes, then
	/// given to the sync controller on success and cleared.
	/// </summary>
	protected Dictionary<string, int> newMaxIDs;

    protected AbstractGEModelManager _geModelManager;

    [SerializeField]
    protected BaseModelProvider _localModelProvider;
    [SerializeField]
    protected List<string> _geModelTypeNames;
    [SerializeField]
	protected List<string> _geUserDataTypeNames;

	/// <summary>
	/// Maps a model type to its user-data type; ApplyUDModificationInternal matches keys with
	/// IsAssignableFrom, so a subclass model uses the first matching base entry.
	/// </summary>
	protected Dictionary<Type, Type> userDataTypeMap;

	/// <summary>
	/// User datas in the most recent save batch; rebuilt by each PrepareModelsForSync and set to
	/// null on reset.
	/// </summary>
	protected HashSet<GEUserData> syncingUserDatasCache;
	/// <summary>
	/// Keyed by user-data type; each value is the model list the model manager returns for the
	/// first model type mapped to that user-data type.
	/// </summary>
	protected Dictionary<Type, object> allGEModelsCache;

	/// <summary>
	/// Request ids are compared by reference with eArg.requestId, so replacing one on reset makes
	/// callbacks still pending for the old request return early.
	/// </summary>
	private object loadingRequestId = new object();
	private object syncingRequestId = new object();
	private object serverSyncSavingRequestId = new object();

	/// <summary>
	/// User datas changed since the last save, one set per user-data type; a HashSet means data
	/// changed several times is saved once.
	/// </summary>
	private Dictionary<Type, HashSet<GEUserData>> changedModelsCache = new Dictionary<Type, HashSet<GEUserData>>();

	protected UserDataSync.ModificationsSyncController syncController;

	/// <summary>
	/// Guards the apply path and the shared helper and copy lists; C# lock is reentrant, so the
	/// single-modification call can re-enter it through applayUDModifications on the same thread.
	/// </summary>
	private object lockObject = new object();
	private bool isLoaded;

	public override event EventHandler<GEUserDataManagerLoadingEventArgs> loadingEventHandler;
	public override event EventHandler<GEUserDataManagerRuntimeErrorEventArgs> runtimeErrorEventHandler;

	public override event Action ModificationsSyncStarted;
	public override event Action<bool> ModificationsSyncCompleted;

	public override event Action ModificationsFromServerSynced;
	public override event Action ModificationsSyncFailed;

    protected object remoteLoadingRequestId = new object();
    protected object remoteSyncingRequestId = new object();

    public override BaseModelProvider LocalModelProvider
    {
        get
        {
            return _localModelProvider;
        }
        set
        {
            _localModelProvider = value;
        }
    }

    public override bool IsLoaded
    {
        get
        {
            return isLoaded;
        }
    }

	public override bool IsServerSyncInProgress
	{
		get { return isServerSyncInProgress; }
	}

	/// <summary>
	/// Must run before init, which reads these lists; entry i of one array pairs with entry i of
	/// the other, and the counts must match.
	/// </summary>
	public void Init(String[] modelTypeNames, String[] udTypeNames)
	{
		_geModelTypeNames = new List<string>(modelTypeNames);
		_geUserDataTypeNames = new List<string>(udTypeNames);
	}

    /// <summary>
    /// The map has to exist before InitChangedModelsCache, which creates one set per mapped
    /// user-data type.
    /// </summary>
    public override void init(AbstractGEModelManager modelManager)
    {
        _geModelManager = modelManager;
        InitUserDataTypeMap();
        InitChangedModelsCache();

	    syncController = new ModificationsSyncController();

	    syncController.ModificationsSyncStarted += OnModificationsSyncStarted;
		syncController.ModificationsSyncCompleted += OnModificationsSyncCompleted;

    }

    /// <summary>
    /// загружает данные
    /// </summary>
    public override void load()
    {
        // A second load while one is in progress throws. Every model gets empty user data before
        // the cache is handed to the provider, and completion comes back through
        // OnLocalModelProviderLoadingComplete.
        if (isLoading)
        {
            throw new Exception("loading");
        }
        isLoading = true;

        InitAllGEModelsCache();
        SetEmptyUserData();
        _localModelProvider.OnModelsLoadingComplete += OnLocalModelProviderLoadingComplete;
        _localModelProvider.BeginLoadModels(allGEModelsCache, loadingRequestId);
    }

    /// <summary>
    /// применет модификацию
    /// </summary>
    /// <param name="modification"></param>
    public override void applayUDModification(UDModification modification, bool sync=true, bool overwrite=false, bool serverSync=false)
    {
        // While loading, a coroutine retries the call once loading ends.
        if(isLoading)
        {
            Assets.Modules.utils.CoroutineRunner.ImmortalInstance.StartCoroutine(ApplyAfterLoading(modification,sync,false, false));
            return;
        }

        lock (lockObject)
        {
            // Wraps the single modification in the shared helper list so it takes the batch path,
            // then clears the list so the next call starts empty.
            helperModificationsList.Add(modification);
            applayUDModifications(helperModificationsList, sync, overwrite, serverSync);
            helperModificationsList.Clear();
        }
    }

	/// <summary>
	/// Polls once per frame with yield return null until loading clears, then calls the public
	/// method again.
	/// </summary>
	private IEnumerator ApplyAfterLoading(UDModification modification, bool sync = true, bool overwrite = false, bool serverSync = false)
    {
        while (isLoading)
        {
            yield return null;
        }
        applayUDModification(modification, sync, overwrite, serverSync);
    }

	private IEnumerator ApplyAfterLoading(List<UDModification> modifications, bool sync = true, bool overwrite=false, bool serverSync = false)
	{
		while (isLoading)
		{
			yield return null;
		}
		applayUDModifications(modifications, sync, overwrite, serverSync);
	}

    /// <summary>
    /// для старого кода, начал появтяся вместе с синхроном при АТЕ
    /// оборачивает модификцицию list-ом
    /// </summary>
    private List<UDModification> helperModificationsList = new List<UDModification>();
    private List<UDModification> copyModificationsList = new List<UDModification>();

    /// <summary>
    /// применет модификацию
    /// </summary>
    /// <param name="modifications"></param>
    public override void applayUDModifications(List<UDModification> modifications, bool sync = true, bool overwrite=false, bool serverSync=false)
    {
        if (isLoading)
        {
            Assets.Modules.utils.CoroutineRunner.ImmortalInstance.StartCoroutine(ApplyAfterLoading(modifications, sync, false, false));
            return;
        }

        lock (lockObject)
        {
            OnApplyUDModificationStarted();
            if (modifications != null)
            {
                // Works on a private copy of the caller's list, which is also the list passed to
                // AddCollaterialModifications below.
                copyModificationsList.Clear();
                for (int i = 0, count = modifications.Count; i < count; i++)
                {
                    copyModificationsList.Add(modifications[i]);
                }

                // Resource models named in the batch get AutoClamp turned on while the batch is
                // applied and turned off again after it; modifications whose model is not found
                // are skipped.
                List<ResourceUserData> ruds = new List<ResourceUserData>();
                for (int i = 0, count = copyModificationsList.Count; i < count; i++)
                {
                    if (copyModificationsList[i] == null) continue;
                    if (copyModificationsList[i].modelType == typeof(ResourceModel))
                    {
                        GEModel model = FindGEModel(copyModificationsList[i].modelType, copyModificationsList[i].model_id, copyModificationsList[i].model_name_id);
                        if (model == null) continue;
                        ((model.UserData as ResourceUserData)).AutoClamp = true;
                        ruds.Add(model.UserData as ResourceUserData);
                    }
                }

                // Only for local changes: each existing model's user data gets the whole batch
                // through AddCollaterialModifications. Creating modifications are skipped because
                // their model does not exist yet. The count is read once, so entries appended
                // during this loop are not visited here, but the apply loop below, which reads the
                // count again, applies them.
                if (!serverSync)
                {
                    for (int i = 0, count = copyModificationsList.Count; i < count; i++)
                    {
                        UDModification mod = copyModificationsList[i];
                        if (mod == null) continue;
                        if (mod.isModelCreatingModification) continue;
                        GEModel model = FindGEModel(mod.modelType, mod.model_id, mod.model_name_id);
                        if (model == null) continue;
                        model.UserData.AddCollaterialModifications(mod, copyModificationsList);
                    }
                }

                for (int i = 0, count = copyModificationsList.Count; i < count; i++)
                {
                    UDModification mod = copyModificationsList[i];
                    // Each one is applied with sync false, so the batch requests at most one sync
                    // below.
                    ApplyUDModificationInternal(mod,sync:false,overwrite: overwrite, serverSync:serverSync);
                }
                for (int i = 0; i < ruds.Count; i++)
                {
                    ruds[i].AutoClamp = false;
                }
            }

            // Runs even when modifications is null; the Started and Ended hooks always come in
            // pairs inside the lock.
            if (sync)
			{
				PutSyncRequest();
			}

			OnApplyUDModificationEnded();
        }
    }

	private void ApplyUDModificationInternal(UDModification modification, bool sync = true, bool overwrite = false, bool serverSync = false)
	{
		if (modification == null)
		{
			return;
		}
		

		// Only modifications that will be synced get a fresh applyTime; doNotSync ones keep the
		// time they already carry.
		if (!modification.doNotSync)
		{
            modification.applyTime = TimeUtils.GetUnixTimeStamp();
        }

		// Creates the model with its id, or -1 when there is none, and attaches new user data of
		// the mapped type, built with the model as its constructor argument. The model's name is
		// written back so that the stored modification names the model. Created models are not
		// added to changedModelsCache.
		if (modification.isModelCreatingModification)
		{
			Type userDataType;
			if(!userDataTypeMap.TryGetValue(modification.modelType, out userDataType))
			{
				Debug.LogException(new Exception("Failed to get userdata type for model type " + modification.modelType.FullName));
				return;
			}

			GEModel newModel = _geModelManager.CreateModel(modification.modelType, modification.model_id.HasValue ? modification.model_id.Value : -1, modification.model_name_id, modification.string_value);
			if (newModel == null)
			{
				return;
			}

            modification.model_name_id = newModel.Name;

            newModel.UserData = Activator.CreateInstance(userDataType, newModel) as GEUserData;
		}
		else
		{
			GEModel changingModel = FindGEModel(modification.modelType, modification.model_id, modification.model_name_id);
		    // A missing PersistentPrefModel is created on demand; for other types a missing model
		    // is logged and the modification is dropped.
		    if (changingModel == null && modification.modelType == typeof (PersistentPrefModel))
		    {
				Type userDataType;
				if (!userDataTypeMap.TryGetValue(modification.modelType, out userDataType))
				{
					Debug.LogException(new Exception("Failed to get userdata type for model type " + modification.modelType.FullName));
					return;
				}

				GEModel newModel = _geModelManager.CreateModel(modification.modelType, modification.model_id.HasValue ? modification.model_id.Value : -1, modification.model_name_id);

		        if (newModel != null)
		        {
		            newModel.UserData = Activator.CreateInstance(userDataType, newModel) as GEUserData;
		        }
                changingModel = newModel;
            }

		    if (changingModel == null)
			{
				Debug.LogWarning(string.Format("don't find geModel! modification.Id:{0}", modification.Id));
				return;
			}

		    // Writes the resolved model name back so the stored modification carries it even when
		    // it was addressed by id.
		    modification.model_name_id = changingModel.Name;

			DebugConsole.Log(string.Format("MODIFICATION | {0}[{1}|{2}].{3}{4}{5}{6}", modification.modelType.Name, modification.model_id.HasValue ? modification.model_id.ToString() : "null", modification.model_name_id != null ? modification.model_name_id : "null", modification.field_name, modification.field_value.HasValue ? " = " + modification.field_value.ToString() : string.Empty, modification.field_delta.HasValue ? " += " + modification.field_delta.ToString() : string.Empty, modification.string_value != null ? " set " + modification.string_value : string.Empty));

            // Integer fields get value, delta, applyTime and serverSync; string fields get
            // applyTime, replaced with the current time when overwrite is set.
            if (modification.isString == false)
			{
				changingModel.UserData.SetIntValue(modification.field_name, modification.field_value, modification.field_delta, modification.applyTime, serverSync);
			}
			else
			{
                int applyTime = modification.applyTime;
                if (overwrite)
                {
                    applyTime = TimeUtils.GetUnixTimeStamp();
                }
                changingModel.UserData.SetStringValue(modification.field_name, modification.string_value, applyTime);
			}

			// Files the changed user data under the user-data type of the first map entry whose
			// model type is assignable from the model's runtime type; map order decides when
			// several entries match.
			Type modelType = changingModel.GetType();

			foreach (var userDataTypeMapPair in userDataTypeMap)
			{
				Type geModelType = userDataTypeMapPair.Key;
				Type geUserDataType = userDataTypeMapPair.Value;

				if (geModelType.IsAssignableFrom(modelType))
				{
					changedModelsCache[geUserDataType].Add(changingModel.UserData);
					break;
				}
			}
		}

        // doNotSync modifications still change data and can be saved locally with the next batch,
        // but they are not stored for the server and do not request a sync.
        if (modification.doNotSync)
        {
            return;
        }
        syncController.StoreModification(modification);
		if (sync)
		{
            PutSyncRequest();
		}
	}

	/// <summary>
	/// какие модификации могут примениться
	/// </summary>
	/// <param name="modification"></param>
	/// <returns></returns>
	public override bool checkUDModificationApplaying(UDModification modification)
	{
		// Returns false with a warning when the model is not found; otherwise the user data's
		// range check on the field value or delta decides.
		if (isLoading)
		{
			throw new Exception("loading");
		}
		GEModel changingModel = FindGEModel(modification.modelType, modification.model_id, modification.model_name_id);
		if (changingModel == null)
		{
			Debug.LogWarning(string.Format("don't find geModel! modification.Id:{0}", modification.Id));
			return false;
		}
		
		return changingModel.UserData.CheckValueOnOutOfRange(modification.field_name, modification.field_value, modification.field_delta);
	}

	public override bool checkUDModificationsApplaying(List<UDModification> modifications)
	{
		if (isLoading)
		{
			throw new Exception("loading");
		}

		// Stops at the first modification that fails; an empty list returns true.
		for (int i = 0; i < modifications.Count; i++)
		{
			UDModification modification = modifications[i];
			if (!checkUDModificationApplaying(modification))
			{
				return false;
			}
		}
		return true;
	}

    /// <summary>
    /// New request ids make any provider callback still pending for the old requests return early.
    /// Handlers are detached and flags cleared. Changes not yet saved are dropped from the next
    /// batch, and isLoaded is left unchanged.
    /// </summary>
    public override void resetGEUserDataModels()
    {
        remoteLoadingRequestId = new object();
        remoteSyncingRequestId = new object();

        loadingRequestId = new object();
        if (isLoading)
        {
            _localModelProvider.OnModelsLoadingComplete -= OnLocalModelProviderLoadingComplete;
            isLoading = false;
        }

        syncingRequestId = new object();
        serverSyncSavingRequestId = new object();
        if (isSyncing)
        {
            _localModelProvider.OnModelsSavingComplete -= OnLocalModelProviderSavingComplete;
            isSyncing = false;
        }

        if (syncRequest)
        {
            syncRequest = false;
        }

        InitChangedModelsCache();
        syncingUserDatasCache = null;
        allGEModelsCache = null;
    }

	/// <summary>
	/// The flag is cleared in OnServerSyncCompleted or OnServerModificationGetFail.
	/// </summary>
	public override void DoModificationsSyncFromServer()
	{
		isServerSyncInProgress = true;
        syncController.GetFromServer(OnServerModificationsReceived, OnServerModificationGetFail);
	}
     
	private void InitUserDataTypeMap()
	{
		// The lists pair by index; Type.GetType needs assembly-qualified names for types outside
		// the calling assembly and mscorlib, and a duplicate model type makes Dictionary.Add
		// throw.
		if (_geModelTypeNames.Count != _geUserDataTypeNames.Count)
		{
			throw new Exception("_geModelTypeNames.Count != _geUserDataTypeNames.Count");
		}

		userDataTypeMap = new Dictionary<Type, Type>();

		for (int i = 0; i < _geModelTypeNames.Count; i++)
		{
			Type geModelType = Type.GetType(_geModelTypeNames[i]);
			if (geModelType == null)
			{
				throw new Exception(string.Format("don't find {0} type", _geModelTypeNames[i]));
			}
			Type geUserDataType = Type.GetType(_geUserDataTypeNames[i]);
			if (geUserDataType == null)
			{
				throw new Exception(string.Format("don't find {0} type", _geUserDataTypeNames[i]));
			}

			userDataTypeMap.Add(geModelType, geUserDataType);
		}
	}

	private void InitAllGEModelsCache()
	{
		Dictionary<Type, object> _allGEModelsCache = new Dictionary<Type, object>();

		foreach (var userDataTypeMapPair in userDataTypeMap)
		{
			// Several model types can map to one user-data type; only the first in map order
			// supplies the model list.
			if (_allGEModelsCache.ContainsKey(userDataTypeMapPair.Value))
			{
				continue;
			}
            _allGEModelsCache.Add(userDataTypeMapPair.Value, _geModelManager.getModels(userDataTypeMapPair.Key));
		}

		allGEModelsCache = _allGEModelsCache;
	}

	private void SetEmptyUserData()
	{
		foreach (var userDataTypeMapPair in userDataTypeMap)
		{
            // Replaces any existing user data with a fresh instance built from the model.
            IList models = _geModelManager.getModels(userDataTypeMapPair.Key);
			for (int i = 0; i < models.Count; i++)
			{
				GEModel geModel = (GEModel)models[i];
				geModel.UserData = (GEUserData)Activator.CreateInstance(userDataTypeMapPair.Value, geModel);
			}
		}
	}

	private void OnLocalModelProviderLoadingComplete(object sender, ModelProvider_ModelsLoadingEventArgs eArg)
	{
		// Ignores events for other or stale requests; the handler detaches itself only for the
		// matching one. Null models counts as failure.
		if (eArg.requestId != loadingRequestId)
		{
			return;
		}
		AbstractModelProvider modelProvider = (AbstractModelProvider)sender;
		modelProvider.OnModelsLoadingComplete -= OnLocalModelProviderLoadingComplete;

		if (eArg.models != null)
		{
		    OnLoadingSuccessComplete();

        }
		else
		{
			OnLoadingFailedComplete();
		}
	}

	/// <summary>
	/// Subclasses can override this to add steps around the base completion, which clears
	/// isLoading, sets isLoaded and raises the complete event.
	/// </summary>
	protected virtual void OnLoadingSuccessComplete()
	{
        BaseOnLoadingSuccessComplete();
    }

    private void BaseOnLoadingSuccessComplete()
    {
        isLoading = false;
        isLoaded = true;

        if (loadingEventHandler != null)
        {
            loadingEventHandler(this, new GEUserDataManagerLoadingEventArgs() { state = GEUserDataManagerLoadingEventArgs.LoadingState.complete });
        }
    }



    private void OnLoadingFailedComplete()
    {
		if (loadingEventHandler != null)
		{
			loadingEventHandler(this, new GEUserDataManagerLoadingEventArgs { state = GEUserDataManagerLoadingEventArgs.LoadingState.failed, lastErrorMsg = string.Empty });
		}
	}

	/// <summary>
	/// An id takes precedence and the name is then ignored; returns null with a warning when
	/// neither is given.
	/// </summary>
	private GEModel FindGEModel(Type geModelType, int? id, string name)
	{
		if (id.HasValue)
		{
			return _geModelManager.getModelById(geModelType, (int)id);
		}
		
		if (!string.IsNullOrEmpty(name))
		{
			return _geModelManager.getModelByName(geModelType, name);
		}

		Debug.LogWarning("id == null && string.IsNullOrEmpty(name)");
		return null;
	}

    /// <summary>
    /// Starts a save when none is running; otherwise the request waits for OnSyncCompleted.
    /// </summary>
    private void PutSyncRequest()
	{
		if (!syncRequest)
		{
			syncRequest = true;
		}

		if (!isSyncing)
		{
			Sync();
		}
	}

    protected void Sync()
	{
		NewSync();
    }

    /// <summary>
    /// isSyncing is set first and syncRequest cleared before the batch is taken, so changes made
    /// during the save request a further save. Stored modifications go to the controller before the
    /// changed data is saved locally.
    /// </summary>
    protected void NewSync()
	{
		if (isSyncing)
		{
			return;
		}

		isSyncing = true;

		syncRequest = false;

	    syncController.SendToServer();

		Dictionary<Type, List<object>> modelProviderArgs = PrepareModelsForSync();
        BaseOnSync(modelProviderArgs);
    }

	/// <summary>
	/// With nothing usable received, nothing is applied, but pending local changes are still saved
	/// so that the server-sync completion path runs. Otherwise the modifications are applied as
	/// server sync with sync false, so no collateral modifications are added and no sync is
	/// requested.
	/// </summary>
	protected void OnServerModificationsReceived(List<UDModification> modificationsFromServer, Dictionary<string, int> newMaxIDs)
	{
		if (modificationsFromServer == null || modificationsFromServer.Count == 0 || newMaxIDs == null || newMaxIDs.Count == 0)
		{
			Dictionary<Type, List<object>> modelProviderArgs = PrepareModelsForSync();
			BaseOnSyncModificationsFromServer(modelProviderArgs);
			return;
		}

		applayUDModifications(modificationsFromServer, false, false, true);

		this.newMaxIDs = newMaxIDs;

		Dictionary<Type, List<object>> modelProviderArgs1 = PrepareModelsForSync();
		BaseOnSyncModificationsFromServer(modelProviderArgs1);
	}

	/// <summary>
	/// Clears the flag and raises the synced event before the failed event.
	/// </summary>
	protected void OnServerModificationGetFail()
	{
		isServerSyncInProgress = false;
		if (ModificationsFromServerSynced != null)
		{
			ModificationsFromServerSynced();
		}
		if (ModificationsSyncFailed != null)
		{
			ModificationsSyncFailed();
		}
	}

    /// <summary>
    /// Copies each non-empty set into a list under its user-data type and then resets
    /// changedModelsCache. For example, TypeA {u1,u2} and TypeB {} give {TypeA:[u1,u2]} and a
    /// syncing cache of {u1,u2}.
    /// </summary>
    protected Dictionary<Type, List<object>> PrepareModelsForSync()
	{
		Dictionary<Type, List<object>> modelProviderArgs = new Dictionary<Type, List<object>>();
		syncingUserDatasCache = new HashSet<GEUserData>();

		foreach (var pair in GetModelsOnSync())
		{
			Type userDataType = pair.Key;
			HashSet<GEUserData> changedUserDatasCache = pair.Value;

			if (changedUserDatasCache.Count > 0)
			{
				List<object> changingGEUserDatasList = new List<object>();
				foreach (var cachedUserData in changedUserDatasCache)
				{
					changingGEUserDatasList.Add(cachedUserData);
					syncingUserDatasCache.Add(cachedUserData);
				}

				modelProviderArgs.Add(userDataType, changingGEUserDatasList);
			}
		}

		InitChangedModelsCache();
		return modelProviderArgs;
	}

	protected virtual Dictionary<Type, HashSet<GEUserData>> GetModelsOnSync()
	{
		return changedModelsCache;
	}

	protected virtual void BaseOnSync(Dictionary<Type, List<object>> modelProviderArgs)
	{
		_localModelProvider.OnModelsSavingComplete += OnLocalModelProviderSavingComplete;
        _localModelProvider.BeginSaveModels(modelProviderArgs, syncingRequestId);
	}

	/// <summary>
	/// A separate request id and handler let server-sync saves complete apart from ordinary saves.
	/// </summary>
	protected virtual void BaseOnSyncModificationsFromServer(Dictionary<Type, List<object>> modelProviderArgs)
	{
		_localModelProvider.OnModelsSavingComplete += OnLocalSaveOnServerSync;
		_localModelProvider.BeginSaveModels(modelProviderArgs, serverSyncSavingRequestId);
	}

	private void OnLocalModelProviderSavingComplete(object sender, ModelProvider_ModelsSavingEventArgs eArg)
	{
		if (eArg.requestId != syncingRequestId)
		{
			return;
		}
		AbstractModelProvider modelProvider = (AbstractModelProvider)sender;
		modelProvider.OnModelsSavingComplete -= OnLocalModelProviderSavingComplete;

        if (eArg.savingResult == ModelProvider_ModelsSavingEventArgs.SavingResult.success)
        {
            OnLocalModelProviderSavingSuccessComplete(eArg.models);
        }
        else
        {
            OnLocalModelProviderSavingFailedComplete();
        }
	}

	private void OnLocalSaveOnServerSync(object sender, ModelProvider_ModelsSavingEventArgs eArg)
	{
		if (eArg.requestId != serverSyncSavingRequestId)
		{
			return;
		}
		AbstractModelProvider modelProvider = (AbstractModelProvider)sender;
		modelProvider.OnModelsSavingComplete -= OnLocalSaveOnServerSync;

		if (eArg.savingResult == ModelProvider_ModelsSavingEventArgs.SavingResult.success)
		{
			OnLocalSaveOnServerSyncSuccess(eArg.models);
		}
		else
		{
			OnLocalSaveOnServerSyncFail();
		}
	}

	protected virtual void OnLocalModelProviderSavingSuccessComplete(Dictionary<Type, List<object>> models)
	{
        OnSyncCompleted(models);
	}

	/// <summary>
	/// Passing null clears isSyncing and retries any pending request without marking anything
	/// saved.
	/// </summary>
	private void OnLocalModelProviderSavingFailedComplete()
	{
		OnRuntimeError(GEUserDataManagerRuntimeErrorEventArgs.ErrorLevel.warning);
        OnSyncCompleted(null);
    }

	/// <summary>
	/// Assigns by key, so user-data types shared by several model types still get one set.
	/// </summary>
	private void InitChangedModelsCache()
	{
		changedModelsCache.Clear();
		foreach (var userDataTypeMapPair in userDataTypeMap)
		{
			changedModelsCache[userDataTypeMapPair.Value] = new HashSet<GEUserData>();
		}
	}

	protected void OnLocalSaveOnServerSyncSuccess(Dictionary<Type, List<object>> models)
	{
		OnServerSyncCompleted(true, models);
	}

	private void OnLocalSaveOnServerSyncFail()
	{
		OnRuntimeError(GEUserDataManagerRuntimeErrorEventArgs.ErrorLevel.warning);
		OnServerSyncCompleted(false, null);
	}

	/// <summary>
	/// Marks each saved item, logging entries that are not GEUserData, then clears isSyncing and
	/// starts another save if one was requested meanwhile.
	/// </summary>
	protected virtual void OnSyncCompleted(Dictionary<Type, List<object>> models)
	{
		if (models != null)
		{
			foreach (var value in models.Values)
			{
				foreach (var geModel in value)
				{
					if (!(geModel is GEUserData))
					{
						DebugConsole.Log("This is not GEUserData "+ geModel, LogType.Error, true);
						continue;
					}
					(geModel as GEUserData).MarkAsSaved();
				}
			}
		}



		isSyncing = false;
		DebugConsole.Log("SYNC COMPLETE");
		if (syncRequest)
		{
			Sync();
		}

    }

	protected void OnServerSyncCompleted(bool success, Dictionary<Type, List<object>> models)
	{
		if (models != null)
		{
			foreach (var value in models.Values)
			{
				foreach (var geModel in value)
				{
					if (!(geModel is GEUserData))
					{
						DebugConsole.Log("This is not GEUserData " + geModel, LogType.Error, true);
						continue;
					}
					(geModel as GEUserData).MarkAsSaved();
				}
			}
		}

		isSyncing = false;
		DebugConsole.Log("MODIFICATION SYNC COMPLETE");
		// Max ids go to the controller only after a successful save, and are then discarded either
		// way.
		if (success && newMaxIDs != null)
		{
			syncController.UpdateMaxAppliedIDs(newMaxIDs);
		}
        newMaxIDs = null;

		isServerSyncInProgress = false;

		if (ModificationsFromServerSynced != null)
		{
			ModificationsFromServerSynced();
		}


    }

	/// <param name="errorLevel"></param>
	protected void OnRuntimeError(GEUserDataManagerRuntimeErrorEventArgs.ErrorLevel errorLevel)
	{
		if (runtimeErrorEventHandler != null)
		{
			runtimeErrorEventHandler(this, new GEUserDataManagerRuntimeErrorEventArgs(errorLevel));
		}
	}

	private void OnModificationsSyncStarted()
	{
		if (ModificationsSyncStarted != null)
		{
			ModificationsSyncStarted();
		}
	}

	private void OnModificationsSyncCompleted(bool result)
	{
		if (ModificationsSyncCompleted != null)
		{
			ModificationsSyncCompleted(result);
		}
	}

	public override void ShowSyncWarning(string overrideMessage = null)
	{
		syncController.ShowSyncWarning(overrideMessage);
	}

	public override void StopSyncWarning()
	{
		syncController.StopSyncWarning();
	}



	protected virtual void OnApplyUDModificationStarted()
	{
	}

	protected virtual void OnApplyUDModificationEnded()
	{
	}

	/// <summary>
	/// Keys by the user data's exact runtime type; the indexer throws KeyNotFoundException if that
	/// type is not a user-data type in the map.
	/// </summary>
	protected void MarkAsChanged(GEUserData userData)
	{
        changedModelsCache[userData.GetType()].Add(userData);
	}
}
