/*
 * Moves quests through their states in response to conversation ends and game events, and spends
 * resources when a quest is completed. The constructor subscribes to the IsoActionEvent and
 * QuestStateEvent game events and to the dialogue manager's conversation-ended event. A finished
 * conversation tied to a quest advances it one step based on its current state, and a
 * QuestStateEvent may advance it the same way when no conversation link covers that state.
 * BuildingInProcess quests wait for their target object, and the wrapper methods at the end read
 * quest states from the game model's user data.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Assets.Scripts.Lobby;

using PixelCrushers.DialogueSystem;

using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

using GEM;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using QUAVATRAUserDataManger = Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager.QUAVATRAUserDataManger;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

public class QuestController : BaseQuestController, IGameEventObserver
{ 
    /// <summary>
    /// Subscriptions are made on construction, so the event manager and the DialogueManager
    /// instance must already exist when this controller is created.
    /// </summary>
    public QuestController():base()
    {
        EventManager.Subscribe(this, "IsoActionEvent");
        EventManager.Subscribe(this, "QuestStateEvent");

        DialogueManager.Instance.ConversationEndedEvent += OnConversationEnded;
    }

    /// <summary>
    /// Looked up through ComponentProvider on every access rather than cached.
    /// </summary>
    protected static GameEventManager EventManager
    {
        get
        {
            return ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
        }
    }

    protected static AbstractGEModelManager ModelManager
    {
        get
        {
            return (ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager).getModelManager();
        }
    }

    protected IsoBuildingObjectFactory BuildingObjectFactory
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(IsoBuildingObjectFactory)) as IsoBuildingObjectFactory;
        }
    }

    /// <summary>
    /// A quest with no required bundle can always be completed; otherwise RunBundleDownloading is
    /// called for the bundle and the Lobby scene, and the quest counts as completable only when
    /// that call returns false.
    /// </summary>
    public override bool IsAbleToComplete(Quest quest)
    {
        string bundleName = quest.requiredBundleName;

        if(string.IsNullOrEmpty(bundleName))
        {
            return true;
        }
        

        bool isBundleLoading = Singleton<DownloadingSceneController>.Instance.RunBundleDownloading(bundleName, GameSettingsModule.GameScenes.Lobby, true);

        return isBundleLoading == false;
    }
    public override bool IsAbleToComplete(string name)
    {
        Quest quest = DialogueManager.MasterDatabase.GetQuest(name);
        return IsAbleToComplete(quest);
    }

    #region quest

    public override bool MakeQuest(string name)
    {
        Quest quest = DialogueManager.MasterDatabase.GetQuest(name);

        // Unknown names are logged and rejected instead of reaching the Item overload.
        if(quest == null)
        {
            UnityEngine.Debug.LogError("Trying to MakeQuest " + name + " which does not exist in database");
            return false;
        }

        return MakeQuest(quest);
    }
    public override bool MakeQuest(Item item)
    {
        Quest quest = item as Quest;
        if (quest == null)
        {
            return false;
        }
        // The bundle check comes before the resource charge, so a quest that cannot complete costs
        // nothing.
        if(!IsAbleToComplete(quest))
        {
            return false;
        }
        int requiredStars = quest.RequiredStars;

        // Charges RequiredStars units of rum; with 2 rum and 3 stars the balance would go to -1,
        // so nothing is spent and the quest keeps its state.
        if (!ResourceModification("rum", -requiredStars))
        {
            return false;
        }

        SuccessQuest(quest);
        return true;
    }
    protected virtual void SuccessQuest(Quest quest)
    {
        string name = quest.Name;
        QuestLog.SetQuestState(name, QuestState.Success, false);
    }
    public override void AbandonQuest(string name)
    {
        Quest quest = DialogueManager.MasterDatabase.GetQuest(name);
        AbandonQuest(quest);
    }
    public void AbandonQuest(Quest quest)
    {
        QuestLog.SetQuestState(quest.Name, QuestState.Abandoned, false);
    }

    public override void MakeActivActions()
    {

    }

    #region resources
    /// <summary>
    /// Applies a signed change to a named resource: a model that cannot be found, or a change that
    /// would leave the value below zero, returns false without touching user data. With value 5 and
    /// amount -3 the check sees 2, and the modification is applied.
    /// </summary>
    protected bool ResourceModification(string resourceName, int amount)
    {
        AbstractGEManager ge = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

        CommonGEModelManager mm = (CommonGEModelManager)ge.getModelManager();
        QUAVATRAUserDataManger udm = (QUAVATRAUserDataManger)ge.getUserDataManager();

        ResourceModel resourceModel = mm.getModelByName(typeof(ResourceModel), resourceName) as ResourceModel;

        if(resourceModel == null)
        {
            return false;
        }

        if(resourceModel.ResourceUserData.Value + amount < 0)
        {
            return false;
        }

        List<UDModification> l = resourceModel.ResourceUserData.CreateModificationByValue(amount, false);
        udm.applayUDModifications(l, true, false, false);
        return true;
    }
    #endregion

    public override void ConversationEnd(string name)
    {
        // Always throws; conversation ends are handled through OnConversationEnded.
        throw new Exception("The very deprecated ConversationEnd, dont use it");
    }

    private void OnConversationEnded(ConversationController endedConversation)
    {
        Conversation conversation = DialogueManager.MasterDatabase.GetConversation(endedConversation.ConversationModel.conversationName);
        // Conversations without a quest name do not affect quests.
        if (string.IsNullOrEmpty(conversation.questName))
        {
            return;
        }

        Quest quest = DialogueManager.MasterDatabase.GetQuest(conversation.questName);
        if (quest == null)
        {
            DebugConsole.Log("quest is null: " + conversation.questName + " | conversation: " + conversation.Title, LogType.Error, true);
            return;
        }

        // Each handler moves the quest one step; Unassigned, Failure, ReadyToBeAbandoned,
        // Abandoned and any other state are left unchanged.
        switch (QuestLog.GetQuestState(quest.Name))
        {
            case QuestState.Active:
                {
                    OnActiveConversationCompleted(quest);
                    break;
                }
            case QuestState.Success:
                {
                    OnSuccessConversationCompleted(quest);
                    break;
                }
            case QuestState.FinalState:
                {
                    OnFinalConversationCompleted(quest);
                    break;
                }
            case QuestState.BuildingInProcess:
                {
                    OnBuildingInProcessConversationCompleted(quest);
                    break;
                }
            case QuestState.Unassigned:
            case QuestState.Failure:
            case QuestState.ReadyToBeAbandoned:
            case QuestState.Abandoned:
            default:
                break;
        }
    }

    private void OnActiveConversationCompleted(Quest quest)
    {
        QuestLog.SetQuestState(quest.Name, QuestState.CanBeDone, false);
    }
    /// <summary>
    /// A Success quest with a wait target has to wait for its building, so it goes to
    /// BuildingInProcess; one without goes straight to FinalState.
    /// </summary>
    private void OnSuccessConversationCompleted(Quest quest)
    {
        if (string.IsNullOrEmpty(quest.WaitTarget))
        {
            QuestLog.SetQuestState(quest.Name, QuestState.FinalState, false);
        }
        else
        {
            QuestLog.SetQuestState(quest.Name, QuestState.BuildingInProcess, false);
        }
    }
    private void OnFinalConversationCompleted(Quest quest)
    {
        QuestLog.SetQuestState(quest.Name, QuestState.ReadyToBeAbandoned, false);
    }
    /// <summary>
    /// Finishes a BuildingInProcess quest once its target can be checked: a missing wait target or
    /// a target object that cannot be found is logged and forces FinalState. Outside the quest's
    /// scene nothing changes, and while the target still has a BuildingObject the quest keeps
    /// waiting; otherwise it reaches FinalState.
    /// </summary>
    private void OnBuildingInProcessConversationCompleted(Quest quest)
    {
        if(string.IsNullOrEmpty(quest.WaitTarget))
        {
            DebugConsole.Log("Quest doesnt have wait target: " + quest.Name, LogType.Error, true);
            QuestLog.SetQuestState(quest.Name, QuestState.FinalState, false);
            return;
        }

        if (DialogueManager.QuestSceneManager.IsThisCurrentScene(quest.questScene) == false)
        {
            return;
        }

        AbstractIsoStaticObject ief = IsoFieldController.Instance.GetIsoFieldObjectByName(quest.WaitTarget) as AbstractIsoStaticObject;
        if (ief == null)
        {
            DebugConsole.Log("Iso static is null: " + quest.WaitTarget, LogType.Error, true);
            QuestLog.SetQuestState(quest.Name, QuestState.FinalState, false);
            return;
        }
        if(ief.BuildingObject != null)
        {
            return;
        }
        QuestLog.SetQuestState(quest.Name, QuestState.FinalState, false);
        return;
    }

    #endregion
    #region GE
    public void OnNext(string eventId, GameEventsArgs gameEventArgs)
    {
        // Only the two subscribed event ids are handled; any other id is ignored.
        switch (eventId)
        {
            case "IsoActionEvent":
                {
                    OnIsoActionEvent(gameEventArgs);
                    break;
                }
            case "QuestStateEvent":
                {
                    OnQuestStateEvent(gameEventArgs);
                    break;
                }
        }
    }
    private void OnQuestStateEvent(GameEventsArgs gameEventArgs)
    {
        string questTitle = gameEventArgs.GetArg("questName") as string;
        if(string.IsNullOrEmpty(questTitle))
        {
            DebugConsole.Log("questName is null", LogType.Error, true);
            return;
        }
        Quest quest = DialogueManager.MasterDatabase.GetQuest(questTitle);
        // The event's state is used as given; it is not compared with the quest's logged state.
        QuestState questState = (QuestState)gameEventArgs.GetArg("questState");
        TryShiftQuestState(quest, questState);
    }

    //сейчас в игре есть сюжетные задания на 3 звезды у которых нет сюжета в конце (после того как задание выполняется), а есть немедленный переход в FinalState
    //так же из-за этого в квестах выполненных в maingame происходит OnFinalConversationCompleted, что в свою очередь абсолютно неправильно для них
    //Для того чтобы в нашем случае квест был OnFinalConversationCompleted, нужно чтобы не существовало ни одного диалога откуда можно попасть в конец диалога с flags равным состоянию квеста
    private void TryShiftQuestState(Quest quest, QuestState questState)
    {
        if (quest == null)
        {
            DebugConsole.Log("Quest is null", LogType.Error, true);
            return;
        }
        // A subquest that reaches ReadyToBeAbandoned is abandoned at once, before any link check,
        // and its parent may then succeed.
        if (questState == QuestState.ReadyToBeAbandoned && quest.questModel.parentQuest != null)
        {
            AbandonQuest(quest.Name);
            TrySetMainQuestSuccess(quest);
            return;
        }

        // Only these four states can be shifted here; every other state returns unchanged.
        switch (questState)
        {
            case QuestState.Active:
            case QuestState.BuildingInProcess:
            case QuestState.Success:
            case QuestState.FinalState:
                break;
            default:
                return;
        }

        // If any ConversationLink pointing at this quest has the state's bit in its QuestStateEnum
        // mask, the transition is left to the conversation-end path. For a link with Success |
        // FinalState and a FinalState event, the AND is nonzero and the method returns.
        List<GEModel> links = ModelManager.getModels(typeof(ConversationLink));
        for (int i = 0; i < links.Count; i++)
        {
            ConversationLink link = links[i] as ConversationLink;
            if ((link.QuestStateEnum & questState) != 0 && link.linkedTo == quest.Name)
            {
                return;
            }
        }

        switch (questState)
        {
            case QuestState.Active:
                {
                    OnActiveConversationCompleted(quest);
                    break;
                }
            case QuestState.Success:
                {
                    // A Success quest with a building target is only logged here and keeps its
                    // state.
                    if (string.IsNullOrEmpty(quest.WaitTarget) == false)
                    {
                        DebugConsole.Log("GD exception, quest with building doesnt have success conversation");
                        break;
                    }
                    OnSuccessConversationCompleted(quest);
                    break;
                }
            case QuestState.FinalState:
                {
                    OnFinalConversationCompleted(quest);
                    break;
                }
            case QuestState.BuildingInProcess:
                {
                    OnBuildingInProcessConversationCompleted(quest);
                    break;
                }
        }
    }
    private void OnIsoActionEvent(GameEventsArgs gameEventArgs)
    {
        // Only BuildCompleted is handled; a missing type is ignored silently, and any other type
        // is logged as an error.
        string iso_action_event_type = gameEventArgs.GetArg("IsoActionEventType") as string;
        if (string.IsNullOrEmpty(iso_action_event_type))
        {
            return;
        }
        switch (iso_action_event_type)
        {
            case "BuildCompleted":
                {
                    OnBuildCompleted(gameEventArgs.GetArg("IsoObjectName") as string);
                    break;
                }
            default:
                {
                    DebugConsole.Log("Unknown iso_action_event_type: " + iso_action_event_type, LogType.Error, true);
                    break;
                }
        }
    }
    #endregion

    /// <summary>
    /// Every state the shift handlers set on the quest itself (CanBeDone, FinalState,
    /// ReadyToBeAbandoned) comes earlier in this array than the state it leaves, so a shifted quest
    /// is not in any later pass's state within one TryFixBlockedQuests call. A parent set to
    /// Success by its last subquest can still be shifted in the later Success pass. CanBeDone and
    /// Failure entries reach TryShiftQuestState but return unchanged there.
    /// </summary>
    readonly QuestState[] FIX_STATES = new QuestState[] { QuestState.ReadyToBeAbandoned, QuestState.FinalState, QuestState.BuildingInProcess, QuestState.Success, QuestState.Failure, QuestState.CanBeDone, QuestState.Active};

    public void TryFixBlockedQuests()
    {
        for(int i = 0; i < FIX_STATES.Length; i++)
        {
            string[] quests = QuestLog.GetAllQuests(FIX_STATES[i], false);
            for(int quest_idx = 0; quest_idx < quests.Length; quest_idx++)
            {
                DebugConsole.Log("QuestController::TryFixBlockedQuests, TryShiftQuestState " + quests[quest_idx]);
                Quest quest = DialogueManager.MasterDatabase.GetQuest(quests[quest_idx]);
                if (quest != null)
                {
                    TryShiftQuestState(quest, FIX_STATES[i]);
                }
            }
        }
    }

    #region IGameEventObserver interface
    public void OnCompleted(string eventId)
    {
    }
    public void OnError(GameEventsArgs gameEventArgs)
    {
    }
    #endregion

    protected void OnBuildCompleted(string objectName)
    {
        if(string.IsNullOrEmpty(objectName))
        {
            Debug.LogError("Object name is empty or null");
            return;
        }

        // Only the first BuildingInProcess quest waiting on this object is finished; other quests
        // with the same target stay waiting.
        string[] res_quests = QuestLog.GetAllQuests(QuestState.BuildingInProcess, false);

        Quest quest = null;
        for(int i = 0; i < res_quests.Length;  i++)
        {
            Quest res_quest = DialogueManager.MasterDatabase.GetQuest(res_quests[i]);
            if(res_quest.WaitTarget == objectName)
            {
                quest = res_quest;
                break;
            }
        }

        if(quest == null)
        {
            return;
        }

        QuestLog.SetQuestState(quest.Name, QuestState.FinalState, false);
    }
    /// <summary>
    /// The parent succeeds only when every subquest is Abandoned, which includes the caller's
    /// subquest because it is abandoned first; a parent with no subquests succeeds at once.
    /// </summary>
    private bool TrySetMainQuestSuccess(Quest quest)
    {
        Quest main_quest = quest.questModel.parentQuest.DatabaseRecord;
        QuestModel[] subQuests = main_quest.questModel.SubQuests;

        for(int i = 0; i < subQuests.Length; i++)
        {
            if (QuestLog.GetQuestState(subQuests[i].Name) != QuestState.Abandoned)
            {
                return false;
            }
        }

        SuccessQuest(main_quest);

        return true;
    }

    #region model wrapper
    /// <summary>
    /// The state mask is turned into the set of stored integers via QuestStateToInt, then each
    /// model's stored state is tested against that set. Models are scanned from last to first, so
    /// unsorted results come out in reverse model order.
    /// </summary>
    public string[] GetAllQuests(QuestState flags, bool sortByName)
    {
        List<GEModel> quests = ModelManager.getModels(typeof(QuestModel));
        List<string> ret = new List<string>();

        HashSet<int> int_flags = new HashSet<int>();

        foreach (KeyValuePair<QuestState, int> kvp in QuestModelUserData.QuestStateToInt)
        {
            if(flags.HasFlag(kvp.Key) == false)
            {
                continue;
            }

            int_flags.Add(kvp.Value);
        }

        for (int i = quests.Count - 1; i >= 0; i--)
        {
            QuestModel quest = quests[i] as QuestModel;
            QuestModelUserData ud = quest.UserData as QuestModelUserData;

            if (int_flags.Contains(ud.state))
            {
                ret.Add(quests[i].Name);
            }
        }
        if (sortByName)
        {
            ret.Sort();
        }
        return ret.ToArray();
    }
    /// <summary>
    /// Same filter as GetAllQuests, returning the models; sorting uses string.Compare on the names,
    /// which is culture-sensitive.
    /// </summary>
    public List<QuestModel> GetAllQuestModelsByState(QuestState stateMask, bool sortByName)
    {
        List<GEModel> quests = ModelManager.getModels(typeof(QuestModel));
        List<QuestModel> questsModels = new List<QuestModel>();

        HashSet<int> int_flags = new HashSet<int>();

        foreach (KeyValuePair<QuestState, int> kvp in QuestModelUserData.QuestStateToInt)
        {
            if (stateMask.HasFlag(kvp.Key) == false)
            {
                continue;
            }

            int_flags.Add(kvp.Value);
        }

        for (int i = quests.Count - 1; i >= 0; i--)
        {
            QuestModel quest = quests[i] as QuestModel;
            QuestModelUserData ud = quest.UserData as QuestModelUserData;

            if (int_flags.Contains(ud.state))
            {
                questsModels.Add(quest);
            }
        }

        if (sortByName)
        {
            questsModels.Sort(QuestByNameComparison);
        }
        return questsModels;
    }

    private int QuestByNameComparison(QuestModel a, QuestModel b)
    {
        return string.Compare(a.name, b.name);
    }

    /// <summary>
    /// Reverse-maps the stored integer through QuestStateToInt; a value with no entry yields
    /// Unassigned.
    /// </summary>
    public QuestState GetQuestState(string title)
    {
        QuestModel quest = ModelManager.getModelByName(typeof(QuestModel), title) as QuestModel;
        QuestModelUserData ud = quest.UserData as QuestModelUserData;

        foreach (KeyValuePair<QuestState, int> kvp in QuestModelUserData.QuestStateToInt)
        {
            if (kvp.Value != ud.state)
            {
                continue;
            }

            return kvp.Key;
        }

        return QuestState.Unassigned;
    }

    #endregion
}
