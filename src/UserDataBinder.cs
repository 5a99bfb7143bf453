/*
 * Connects the game's user-data models to the Dialogue System database and keeps them in step.
 * While no iso field exists, each scene change that is not into a preloader folds the legacy
 * SAVED_PREFS JSON into per-key PersistentPrefModel entries. Once a field exists, Init runs once:
 * it waits for the GE manager and the dialogue database, then pushes saved Lua data, resource
 * values, last episode and level names and stored quest states into the database, and repairs
 * quest states. After that, conversation ends, QuestStateEvent events and Lua variable changes
 * each write a fresh SAVED_GAME snapshot. The pref methods keep PersistentPrefModel data and
 * mirror writes to PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityUtils.GameEventModule;

public class UserDataBinder : MonoBehaviour, IGameEventObserver
{
    /// <summary>
    /// Names of Dialogue System database variables that SetVariables and the resource handlers
    /// write into.
    /// </summary>
    private const string DB_NAME_LIFES = "Lifes";
    private const string DB_NAME_GOLD = "TotallAmount";
    private const string DB_NAME_COINS = "Coins";
    private const string DB_NAME_RUM = "Rum";
    private const string DB_NAME_LAST_EPISODE = "LastEpisode";
    private const string DB_NAME_LAST_NOT_BONUS_LEVEL = "LastNBLevel";

    private const string STATE_NONE = "none";
    private const string STATE_FIELD = "State";

    private const string PLAYER_NAME = "Name";

    private GEM.CommonGEModelManager userModelManager;
    private PCGEUserDataManger userDataManager;
    private DialogueDatabase mdb;
    private List<GEModel> questModels;

    /// <summary>
    /// SAVED_GAME holds the Lua save string under "data"; SAVED_PREFS holds the legacy JSON of all
    /// prefs, which the migration empties.
    /// </summary>
    private IsoModel savedGameModel;
    private IsoModel savedPrefsModel;

    private GameEventManager eventManager;

    private QuestController questController
    {
        get { return (QuestController) ComponentProvider.GetProviderComponent(typeof (BaseQuestController)); }
    }

    public static UserDataBinder Instance { get; private set; }

    public bool IsInited { get; private set; }

    /// <summary>
    /// Start only registers the component and subscribes; the loading waits for a scene change that
    /// has an iso field.
    /// </summary>
    private void Start()
    {
        ComponentProvider.RegisterComponent(typeof (UserDataBinder), this);
        Instance = this;
        IsInited = false;
        
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnActiveSceneChanged(Scene scene, Scene another)
    {
        // Unity's activeSceneChanged passes the replaced scene first and the newly active scene
        // second, so this skips changes into a preloader scene.
        if (another.name.Contains("preloader"))
        {
            return;
        }

        // Without an iso field the handler stays subscribed and the migration runs on each later
        // change; after the "{}" write a repeat finds no keys.
        if (IsoFieldController.Instance == null)
        {
            var gem = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
            userModelManager = gem.getModelManager() as GEM.CommonGEModelManager;
            userDataManager = gem.getUserDataManager() as PCGEUserDataManger;
            savedPrefsModel = (IsoModel) gem.getModelManager().getModelByName(typeof (IsoModel), "SAVED_PREFS");
            MigrateOneModelToPackOfModels();
            return;
        }

        // Unsubscribing before starting Init makes it run only once for this component.
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        StartCoroutine(Init());
    }

    private void MigrateOneModelToPackOfModels()
    {
        if (savedPrefsModel == null || userModelManager == null || userDataManager == null)
        {
            return;
        }

        var ud = savedPrefsModel.UserData as IsoModelUserData;
        if (ud == null)
        {
            return;
        }

        var json = ud.Json as JSONClass;
        if (json == null)
        {
            return;
        }

        // Each top-level key becomes its own PersistentPrefModel with id -1, named after the key,
        // whose data is set through a modification that carries the key's JSON text. For example,
        // {"a":…,"b":…} yields models "a" and "b".
        var keys = json.getKeys();
        foreach (var key in keys)
        {
            var model = userModelManager.CreateModel(typeof (PersistentPrefModel), -1, key) as PersistentPrefModel;
            string data = json[key].ToString();

            model.UserData = Activator.CreateInstance(typeof (PersistentPrefUserData), model) as PersistentPrefUserData;
            userDataManager.applayUDModification((model.UserData as PersistentPrefUserData).CreateModification(data));
        }

        // Overwriting SAVED_PREFS with an empty object means a later call finds no keys and
        // creates nothing.
        userDataManager.applayUDModification((savedPrefsModel.UserData as IsoModelUserData).CreateModification("{}"));
    }

    private IEnumerator RestartQuests()
    {
        // Polls once per frame; the quest models and the iso field must both be ready before any
        // state is touched.
        while (userModelManager == null || !userModelManager.IsLoaded || IsoFieldController.Instance == null || !IsoFieldController.Instance.Initialized)
        {
            yield return null;
        }
        var questsAbandoned = QuestLog.GetAllQuests(QuestState.Abandoned, false);
        var questsUnassigned = QuestLog.GetAllQuests(QuestState.Unassigned, false);

        // First pass: an abandoned focus-group quest with at least one unassigned child is set to
        // Abandoned again. This re-syncs QuestLog and writes user data only if the stored state
        // differs.
        for (int i = 0; i < questsAbandoned.Length; i++) 
        {
            var questModel = (QuestModel)userModelManager.getModelByName (typeof(QuestModel), questsAbandoned [i]);
            bool hasUnassignedChild = false;
            if (questModel == null || !questModel.HasFocusGroup (DialogueFactoriesController.fgID)) 
            {
                continue;
            }      
            foreach (var transition in questModel.childTransitions) 
            {
                var child = transition.DestinationQuest;
                if (child == null) 
                {
                    continue;
                } 
                if (QuestLog.GetQuestState (child.name) == QuestState.Unassigned) 
                {
                    hasUnassignedChild = true;
                    break;
                }
            }
            if (hasUnassignedChild) 
            {
                SetQuestState (questModel, QuestState.Abandoned);
            }      
        }
        // Second pass: an unassigned focus-group quest is activated when it has at least one
        // parent transition and every parent inside the focus group is abandoned. Null parents and
        // parents outside the group are skipped but still count as existing. So one abandoned
        // parent plus one parent outside the group activates the quest, while a quest with no
        // parent transitions stays unassigned.
        for (int i = 0; i < questsUnassigned.Length; i++) 
        {
            var questModel = (QuestModel) userModelManager.getModelByName (typeof(QuestModel), questsUnassigned [i]);
            bool areParentsDone = true;
            if (questModel == null || !questModel.HasFocusGroup (DialogueFactoriesController.fgID)) 
            {
                continue;
            }
            bool parentsExist = false;
            foreach (var transition in questModel.parentTransitions) 
            {
                parentsExist = true;
                var parent = transition.SourceQuest;
                if (parent == null || !parent.HasFocusGroup (DialogueFactoriesController.fgID)) 
                {
                    continue;
                }
                if (QuestLog.GetQuestState (parent.name) != QuestState.Abandoned) 
                {
                    areParentsDone = false;
                    break;
                }
            }
            if (areParentsDone && parentsExist) 
            {
                SetQuestState (questModel, QuestState.Active);
            }
        }
        IsInited = true;
    }

    /// <summary>
    /// QuestLog is always updated; the user-data write happens only when the stored state differs,
    /// so reapplying the same state creates no modification.
    /// </summary>
    private void SetQuestState(QuestModel questModel, QuestState state)
    {
        DebugConsole.Log("UserDataBinder::SetQuestState " + questModel.name + " to " + state.ToString());
        QuestLog.SetQuestState(questModel.Name, state, true);
        var ud = questModel.UserData as QuestModelUserData;
        if (ud.QuestState != state)
        {
            Debug.Log("Setting quest state of " + questModel.name + " to " + state.ToString());
            userDataManager.applayUDModifications(ud.CreateQuestStateModifications(state));
        }
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        DialogueLua.OnVariableValueChanged -= OnLuaVariableChanged;

        // The resource handlers can only have been attached once userModelManager was set, so they
        // are detached only in that case.
        if (userModelManager != null)
        {
            userModelManager.LifeResource.ResourceUserData.ValueChangedEvent -= OnLifes;
            userModelManager.GoldResource.ResourceUserData.ValueChangedEvent -= OnGold;
            userModelManager.CoinResource.ResourceUserData.ValueChangedEvent -= OnCoins;
            userModelManager.RumResource.ResourceUserData.ValueChangedEvent -= OnRum;
        }

        DialogueManager.Instance.ConversationEndedEvent -= ConversationEndedEvent;
        if (eventManager != null)
        {
            eventManager.Unsubscribe(this, "QuestStateEvent");
        }
    }

    /// <summary>
    /// Returns one modification that replaces SAVED_GAME with {"data": &lt;Dialogue System save
    /// string&gt;}, the shape SetVariables reads back. Until SetVariables has found SAVED_GAME, the
    /// list is empty and nothing is saved.
    /// </summary>
    public virtual List<UDModification> CreateSaveModifications()
    {
        var modifications = new List<UDModification>();

        if (savedGameModel == null || savedGameModel.UserData == null)
        {
            Debug.LogError(":: SAVED_GAME :: model or ud is null", this);
            return modifications;
        }

        var save = new JSONClass();
        var saveData = PersistentDataManager.GetSaveData();
        save["data"] = saveData;
        modifications.Add((savedGameModel.UserData as IsoModelUserData).CreateModification(save.ToString()));

        return modifications;
    }

    /// <summary>
    /// PlayerPrefs is written first and unconditionally, so the value persists locally even when
    /// the model manager is not ready and the method returns early. A missing PersistentPrefModel
    /// is created with id -1. If an IsoSaveManager exists the modification goes to it; otherwise it
    /// is applied directly.
    /// </summary>
    public virtual void SavePrefsModifications(string prefName, string value = "1")
    {
        PlayerPrefs.SetString(prefName, value);
        PlayerPrefs.Save();

        var modifications = new List<UDModification>();

        if(userModelManager == null)
        {
            DebugConsole.Log("Writing persistent prefs" + prefName + "before userModelManagerInited", LogType.Warning);
            return;
        }

        var model = userModelManager.getModelByName(typeof(PersistentPrefModel), prefName) as PersistentPrefModel;
        if(model == null)
        {
            model = userModelManager.CreateModel(typeof(PersistentPrefModel), -1, prefName) as PersistentPrefModel;
            model.UserData = Activator.CreateInstance(typeof (PersistentPrefUserData), new object[] { model }) as PersistentPrefUserData;
        }
        modifications.Add((model.UserData as PersistentPrefUserData).CreateModification(value));

        if (IsoSaveManager.Instance != null)
        {
            IsoSaveManager.Instance.RequestAddModifications(modifications);
        } 
        else 
        {
            userDataManager.applayUDModifications(modifications);
        }
    }
    
    /// <summary>
    /// The PersistentPrefModel data takes priority over PlayerPrefs, which is returned only while
    /// SAVED_PREFS is unavailable. PlayerPrefs gives "" for an absent key, so a missing model (data
    /// null) also logs the mismatch warning. Null or empty data yields defaultValue even if
    /// PlayerPrefs holds a value.
    /// </summary>
    public virtual string GetString(string prefName, string defaultValue = "")
    {
        var valueFromPrefs = PlayerPrefs.GetString(prefName);
        if (savedPrefsModel == null || savedPrefsModel.UserData == null)
        {
            DebugConsole.Log(":: SAVED_PREFS :: model or ud is null, pref value: " + valueFromPrefs, LogType.Error);
            return valueFromPrefs;
        }

        string data = null;
        var model = userModelManager.getModelByName(typeof(PersistentPrefModel), prefName);
        if(model != null)
        {
            data = (model.UserData as PersistentPrefUserData).data;
        }

        if(valueFromPrefs != data)
        {
            DebugConsole.Log("Prefs Data & UD Data diffrent", LogType.Warning);
        }
        
        return string.IsNullOrEmpty(data) ? defaultValue : data;
    }

    /// <summary>
    /// Stored as decimal text; for example, 7 becomes "7".
    /// </summary>
    public void SetInt(string prefName, int value = 1)
    {
        SavePrefsModifications(prefName, value.ToString());
    }

    /// <summary>
    /// Checks only the models, not PlayerPrefs.
    /// </summary>
    public bool HasKey(string prefName)
    {
        return userModelManager.getModelByName(typeof (PersistentPrefModel), prefName) != null;
    }

    /// <summary>
    /// For example, stored "42" returns 42, while missing, empty or non-numeric text such as "abc"
    /// returns defaultValue.
    /// </summary>
    public int GetInt(string prefName, int defaultValue = -1)
    {
        var str = GetString(prefName, string.Empty);
        int value;
        if (int.TryParse(str, out value))
        {
            return value;
        }
        return defaultValue;
    }

    /// <summary>
    /// Polls every frame, first until the GE manager is registered, then until both managers cast
    /// to the expected types and report IsLoaded. If the manager object becomes null meanwhile, it
    /// stops early and leaves the fields unready, which Init checks below.
    /// </summary>
    private IEnumerator WaitForGem()
    {
        var gem = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
        while (gem == null)
        {
            yield return null;
            gem = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
        }

        userModelManager = gem.getModelManager() as GEM.CommonGEModelManager;
        userDataManager = gem.getUserDataManager() as PCGEUserDataManger;

        while (userModelManager == null || userDataManager == null || !userModelManager.IsLoaded || !userDataManager.IsLoaded)
        {
            yield return null;
            if (gem == null)
            {
                yield break;
            }
            userModelManager = gem.getModelManager() as GEM.CommonGEModelManager;
            userDataManager = gem.getUserDataManager() as PCGEUserDataManger;
        }
    }

    private IEnumerator Init()
    {
        // Yielding the enumerator runs WaitForGem as a nested coroutine, so Init resumes only
        // after it finishes.
        yield return WaitForGem();

        if (userModelManager == null || userDataManager == null || !userModelManager.IsLoaded || !userDataManager.IsLoaded)
        {
            DebugConsole.Log("Something went wrong while waiting for gem", LogType.Error);
            yield break;
        }

        var dialogueSystemController = (DialogueSystemController) SceneComponentProvider.GetComponent(typeof (DialogueSystemController));
        // Quest items and variables are read from the master database, so it must be initialized
        // first.
        while (!dialogueSystemController.IsDatabaseInitialized)
        {
            yield return null;
        }

        savedPrefsModel = (IsoModel) userModelManager.getModelByName(typeof (IsoModel), "SAVED_PREFS");

        // A user-data reset reruns the whole processing through OnUserDataResetted.
        userDataManager.UserDataResetted += OnUserDataResetted;
        yield return ProcessCurrentUserData();

        // Writes an immediate snapshot once the stored data has been applied and the quests
        // repaired.
        userDataManager.applayUDModifications(CreateSaveModifications());
        // These listeners are attached only after processing, so the load steps above cannot
        // trigger save writes through them.
        DialogueManager.Instance.ConversationEndedEvent += ConversationEndedEvent;

        eventManager = ComponentProvider.GetProviderComponent(typeof (GameEventManager)) as GameEventManager;
        eventManager.Subscribe(this, "QuestStateEvent");

        DialogueLua.OnVariableValueChanged += OnLuaVariableChanged;
    }

    private IEnumerator ProcessCurrentUserData()
    {
        IsInited = false;

        // Detaching first matters because SetVariables attaches the handlers again; without it,
        // each user-data reset would add another subscription.
        userModelManager.LifeResource.ResourceUserData.ValueChangedEvent -= OnLifes;
        userModelManager.GoldResource.ResourceUserData.ValueChangedEvent -= OnGold;
        userModelManager.CoinResource.ResourceUserData.ValueChangedEvent -= OnCoins;
        userModelManager.RumResource.ResourceUserData.ValueChangedEvent -= OnRum;

        // Without a master database the variables and quest states are skipped, but quests are
        // still restarted.
        if (DialogueManager.HasInstance &&
                    DialogueManager.MasterDatabase != null)
        {
            this.mdb = DialogueManager.MasterDatabase;
            SetVariables();
            SetQuestStates();
        }
        else
        {
            DebugConsole.Log("DialogueSystem is not available", LogType.Error);
        }

        yield return RestartQuests();

        IsInited = true;
    }

    private void OnUserDataResetted()
    {
        StartCoroutine(ProcessCurrentUserData());
    }

    private void SetVariables ()
    {
        // Saved Lua data is applied first with KeepAllLoaded; then the resource-backed variables
        // are overwritten with the current resource values.
        savedGameModel = (IsoModel) userModelManager.getModelByName(typeof (IsoModel), "SAVED_GAME");

        if (savedGameModel != null && savedGameModel.UserData != null && (savedGameModel.UserData as IsoModelUserData).Json != null && !JSON.IsNull((savedGameModel.UserData as IsoModelUserData).Json, "data"))
        {
            JSONNode data = (savedGameModel.UserData as IsoModelUserData).Json ["data"];
            if (data != null)
            {
                PersistentDataManager.ApplySaveData(data.Value, DatabaseResetOptions.KeepAllLoaded);
            }
        }

        // Each variable gets the current resource value, and its handler keeps it updated
        // afterwards.
        int life = userModelManager.LifeResource.ResourceUserData.Value;
        var dataBaseVariable = mdb.GetVariable(DB_NAME_LIFES);
        dataBaseVariable.InitialFloatValue = life;
        
        userModelManager.LifeResource.ResourceUserData.ValueChangedEvent += OnLifes;
        
        int gold = userModelManager.GoldResource.ResourceUserData.Value;
        mdb.GetVariable(DB_NAME_GOLD).InitialFloatValue = gold;
        userModelManager.GoldResource.ResourceUserData.ValueChangedEvent += OnGold;
        
        int coins = userModelManager.CoinResource.ResourceUserData.Value;
        mdb.GetVariable(DB_NAME_COINS).InitialFloatValue = coins;
        userModelManager.CoinResource.ResourceUserData.ValueChangedEvent += OnCoins;
        
        int rum = userModelManager.RumResource.ResourceUserData.Value;
        mdb.GetVariable(DB_NAME_RUM).InitialFloatValue = rum;
        userModelManager.RumResource.ResourceUserData.ValueChangedEvent += OnRum;

        EpisodeModel episode = userDataManager.GetLastAvailableEpisode();
        // An empty name stands for no available episode; the level below works the same way.
        string lastEpisodeName = string.Empty;

        if (episode != null)
        {
            lastEpisodeName = episode.Name;
        }

        mdb.GetVariable(DB_NAME_LAST_EPISODE).InitialValue = lastEpisodeName;

        LvlModel level = userDataManager.GetLastAvailableNotBonusLvl();
        string lastLevelName = String.Empty;

        if (level != null)
        {
            lastLevelName = level.Name;
        }

        mdb.GetVariable(DB_NAME_LAST_NOT_BONUS_LEVEL).InitialValue = lastLevelName;
    }

    void SetQuestStates () 
    {
        questModels = userModelManager.getModels (typeof(QuestModel)); 

        foreach (var questModel in questModels) 
        {
            var item = mdb.GetItem (questModel.Name);
            if (item == null) 
            {
                continue;
            }
            var ud = questModel.UserData as QuestModelUserData;
            var model = questModel as QuestModel;
            // A quest that has a database item but lies outside the active focus group is forced
            // to Abandoned unless it is still unassigned. Otherwise its stored state is replayed
            // into QuestLog.
            if (!model.HasFocusGroup (DialogueFactoriesController.fgID) && ud.QuestState != QuestState.Unassigned) 
            {
                SetQuestState (model, QuestState.Abandoned);
                continue;
            }
            switch (ud.QuestState) 
            {
            case QuestState.Active:
                SetQuestState (model, QuestState.Active);
                break;
            case QuestState.Success:
                SetQuestState (model, QuestState.Success);
                break;
            case QuestState.BuildingInProcess:
                SetQuestState (model, QuestState.BuildingInProcess);
                break;
            case QuestState.ReadyToBeAbandoned:
                SetQuestState (model, QuestState.ReadyToBeAbandoned);
                break;
            case QuestState.Abandoned:
                SetQuestState (model, QuestState.Abandoned);
                break;
            case QuestState.CanBeDone:
                SetQuestState (model, QuestState.CanBeDone);
                break;
            case QuestState.FinalState:
                SetQuestState (model, QuestState.FinalState);
                break;
            // Any stored state not listed above maps to Unassigned, which also rewrites the stored
            // state.
            default:
                SetQuestState (model, QuestState.Unassigned);
                break;
            }
        }
    }

    /// <summary>
    /// Reapplies the saved Lua string to the Dialogue System; savedGameModel must already have been
    /// set by SetVariables.
    /// </summary>
    private void OnSavedDataChanged ()
    {
        JSONNode savedData = (savedGameModel.UserData as IsoModelUserData).Json;
        PersistentDataManager.ApplySaveData(savedData["data"].Value, DatabaseResetOptions.KeepAllLoaded);
    }

    /// <summary>
    /// The resource handlers ignore the passed value and read the resource's current value; they do
    /// nothing before mdb is set.
    /// </summary>
    void OnRum (int obj)
    {
        if (mdb != null)
        {
            var value = userModelManager.RumResource.ResourceUserData.Value;
            mdb.GetVariable (DB_NAME_RUM).InitialFloatValue = value;
        }
    }

    void OnCoins (int obj)
    {
        if (mdb != null)
        {
            var value = userModelManager.CoinResource.ResourceUserData.Value;
            mdb.GetVariable (DB_NAME_COINS).InitialFloatValue = value;
        }
    }

    void OnGold (int obj)
    {
        if (mdb != null)
        {
            var value = userModelManager.GoldResource.ResourceUserData.Value;
            mdb.GetVariable (DB_NAME_GOLD).InitialFloatValue = value;
        }
    }

    void OnLifes (int obj)
    {
        if (mdb != null)
        {
            var value = userModelManager.LifeResource.ResourceUserData.Value;
            mdb.GetVariable (DB_NAME_LIFES).InitialFloatValue = value;
        }
    }

    /// <summary>
    /// Each trigger writes a full snapshot rather than a delta.
    /// </summary>
    private void ConversationEndedEvent(ConversationController endedConversation)
    {
        userDataManager.applayUDModifications(CreateSaveModifications());
    }

    public void OnCompleted(string eventId)
    {
    }

    public void OnNext(string eventId, GameEventsArgs gameEventArgs)
    {
        // Only events whose Type argument is QuestStateEvent cause a save.
        if ((string) gameEventArgs.GetArg("Type") == "QuestStateEvent")
        {
            userDataManager.applayUDModifications(CreateSaveModifications());
        }
    }

    public void OnError(GameEventsArgs gameEventArgs)
    {
    }

    private void OnLuaVariableChanged(string variableName, object value)
    {
        userDataManager.applayUDModifications(CreateSaveModifications());
    }
}
