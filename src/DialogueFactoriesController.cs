/*
 * Builds dialogue-system triggers from game-engine models once a quest scene becomes active: one
 * quest trigger per QuestModel in the current focus group, then one conversation trigger per
 * unstarted conversation whose linked quest is in that group. Start subscribes to scene changes
 * and waits for FocusGroupController to exist before listening for focus-group changes. The first
 * switch into a quest scene unsubscribes and runs WaitForInit, which waits for user data and the
 * iso field and then chains InitConversations, which finally sets Initialized. The static fgID
 * caches the effective focus group in _fgID; a focus-group change resets it to -1 so it is
 * recomputed on the next read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UniversalAnalytics;
using UnityEngine;
using UnityUtils.GameEventModule;
using UnityEngine.SceneManagement;
using FocusGroups;

public class DialogueFactoriesController : MonoBehaviour
{
    [SerializeField]
    private DialogueSystemController controller;
    [SerializeField]
    public DialogueEventManagerListener listener;

    private bool _initialized;
    public bool Initialized { get { return _initialized; } }

    /// <summary>
    /// Static cache shared by every instance and by the static fgID getter.
    /// </summary>
    static BaseGEManager gem;

    static BaseGEManager GEM
    {
        get
        {
            // The provider lookup is retried on each access for as long as it keeps returning
            // null.
            if (gem == null)
                gem = ComponentProvider.GetProviderComponent(typeof(BaseGEManager)) as BaseGEManager;
            return gem;
        }
    }

    IEnumerator Start()
    {
        gem = GEM;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
        var fgc = ComponentProvider.GetProviderComponent(typeof(FocusGroupController)) as FocusGroupController;
        // Polls once per frame; until the controller appears, focus-group changes are not
        // observed.
        while (fgc == null)
        {
            yield return null;
            fgc = ComponentProvider.GetProviderComponent(typeof(FocusGroupController)) as FocusGroupController;
        }
        fgc.FocusGroupChanged += OnFocusGroupChanged;
    }

    void OnFocusGroupChanged()
    {
        // Clearing the cache forces fgID to recompute before the quest delta is recalculated on
        // the CatsGEModelManager.
        _fgID = -1;
        var gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
        ((gem.getModelManager() as GEM.CatsGEModelManager)).CalcQuestDelta();
    }

    static bool IsSceneLobby
    {
        get
        {
            // True when the dialogue system's quest scene manager reports that the current scene
            // is a quest scene.
            return DialogueManager.QuestSceneManager.CurrentSceneIsQuestScene;
        }
    }

    private void OnActiveSceneChanged(Scene scene, Scene another)
    {
        if (!IsSceneLobby)
        {
            return;
        }
        // Unsubscribing here means this instance builds its triggers only for the first quest
        // scene it sees.
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;

        StartCoroutine(WaitForInit());
    }

    public static int fgID
    {
        get
        {
            // -1 marks the cache as empty; any non-negative value is returned as is.
            if (_fgID < 0)
            {
                _fgID = Singleton<UserProfileController>.Instance.UserProfile.FocusGroup.questsFocusGroup;
                var group = PixelCrushers.DialogueSystem.DialogueManager.Instance.initialDatabase.focusGroups.Find(f => f.id == _fgID);
                // Falls back to the default group when the database has no group with the user's
                // id or that group does not override quests.
                if (group == null || !group.overrideQuests)
                {
                    _fgID = CustomBuildSettings.Instance.defaultFocusGroupId;
                }

                // A non-default group must also own at least one QuestModel; for example an
                // overriding group 5 with no quest in group 5 still yields the default id.
                if (_fgID != CustomBuildSettings.Instance.defaultFocusGroupId)
                {
                    var models = GEM.getModelManager().getModels(typeof(QuestModel));
                    bool hasQuestInGroup = false;
                    for (int i = 0; i < models.Count; ++i)
                    {
                        if (((QuestModel)models[i]).HasFocusGroup(_fgID))
                        {
                            hasQuestInGroup = true;
                            break;
                        }
                    }
                    if (!hasQuestInGroup)
                    {
                        _fgID = CustomBuildSettings.Instance.defaultFocusGroupId;
                    }
                }
            }

            return _fgID;
        }

    }
    static private int _fgID=-1;
    


    private IEnumerator WaitForInit()
    {
        // One-frame delay before the readiness checks start.
        yield return null;

        UserDataBinder userDataBinder = (UserDataBinder)ComponentProvider.GetProviderComponent(typeof(UserDataBinder));

        // Both readiness flags are polled every frame until user data and the iso field are
        // initialized.
        while (!userDataBinder.IsInited || !IsoFieldController.Instance.Initialized)
        {
            yield return null;
        }

        // The serialized controller reference is replaced by the one found in the scene.
        controller = (DialogueSystemController)SceneComponentProvider.GetComponent(typeof(DialogueSystemController));
        var questModels = GEM.getModelManager().getModels(typeof(QuestModel));
        for (int i = 0; i < questModels.Count; ++i)
        {
            // Quests outside the effective focus group get no trigger.
            if (!((QuestModel)questModels[i]).HasFocusGroup(fgID))
                continue;
            CreateQuestTrigger((QuestModel)questModels[i]);
        }

        // Conversation triggers are created only after every quest trigger has been added.
        StartCoroutine(InitConversations());
    }

    IEnumerator InitConversations()
    {
        yield return null;
        List<GEModel> converstionList = GEM.getModelManager().getModels(typeof(ConversationModel));
        List<GEModel> conversationLinks = GEM.getModelManager().getModels(typeof(ConversationLink));
        // Keyed by conversation id, so a later link with the same id overwrites an earlier one.
        Dictionary<string, ConversationLink> links = new Dictionary<string, ConversationLink>();
        for (int i = 0; i < conversationLinks.Count; ++i)
        {
            ConversationLink link = conversationLinks[i] as ConversationLink;
            links[link.conversationId] = link;
        }

        for (int i = 0; i < converstionList.Count; ++i)
        {
            // Only conversations whose user-data state is 0 get a trigger.
            if (((ConversationModelUserData)converstionList[i].UserData).state != 0)
            {
                continue;
            }
            ConversationLink link;
            if (!links.TryGetValue(((ConversationModel)converstionList[i]).conversationId, out link))
                continue;
            // The link's linkedTo value is the name used to find the owning quest; conversations
            // without such a quest are skipped.
            var qm = GEM.getModelManager().getModelByName(typeof(QuestModel), link.linkedTo) as QuestModel;
            if (qm == null)
                continue;
            if (qm != null)
                if (!qm.HasFocusGroup(fgID))
                    continue;


            CreateConversationTrigger((ConversationModel)converstionList[i], link);
        }

        // Set only after both quest and conversation passes have finished.
        _initialized = true;
    }

    private void OnDestroy()
    {
        (ComponentProvider.GetProviderComponent(typeof(FocusGroupController)) as FocusGroupController).FocusGroupChanged -= OnFocusGroupChanged;
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    private NotMonoBehaviourTrigger CreateConversationTrigger(ConversationModel model, ConversationLink link = null)
    {
        NotMonoBehaviourConversationTrigger trigger = new NotMonoBehaviourConversationTrigger();
        trigger.condition = model.conversationCondition;
        trigger.conversation = model.conversationId;
        trigger.TrackingEvent = model._event;

        // With a link, the condition's quest conditions are replaced by a single one requiring the
        // linked quest in the link's state, or Active when that state is 0.
        if (link != null)
        {
            trigger.condition.questConditions = new QuestCondition[] { new QuestCondition() };
            trigger.condition.questConditions[0].questName = link.linkedTo;
            if (link.QuestStateEnum != 0)
                trigger.condition.questConditions[0].questState = link.QuestStateEnum;
            else
                trigger.condition.questConditions[0].questState = QuestState.Active;
        }

        // The listener receives the trigger; this class keeps no list of its own.
        listener.AddNewTrigger(trigger);

        return trigger;
    }

    private NotMonoBehaviourTrigger CreateQuestTrigger(QuestModel model)
    {
        NotMonoBehaviourQuestTrigger trigger = new NotMonoBehaviourQuestTrigger();
        trigger.condition = model.questCondition;
        trigger.questName = model.Name;

        // The tracking event is built from the model: eventName is parsed into EventTypesEnum,
        // which throws on an unknown name, and eventArgs is parsed as JSON for the arguments.
        trigger.TrackingEvent = new CommonEventParts.RequieredEventDataNode();
        var jcontent = Assets.modules.utils.Json.JSONNode.Parse(model.eventArgs);
        trigger.TrackingEvent.eventType = (CommonEventParts.EventTypesEnum)Enum.Parse(typeof(CommonEventParts.EventTypesEnum), model.eventName);
        trigger.TrackingEvent.ArgsFromJson(jcontent);

        if (model.parentTransitions != null)
        {
            for (int i = 0; i < model.parentTransitions.Count; ++i)
            {
                if (!model.parentTransitions[i].SourceQuest.HasFocusGroup(fgID))
                {
                    continue;
                }
            }

        }
        else
        {
            // Quests without parent transitions get a condition requiring the quest itself to be
            // Unassigned.
            trigger.condition.questConditions = new QuestCondition[] { new QuestCondition() };
            trigger.condition.questConditions[0].questName = model.name;
            trigger.condition.questConditions[0].questState = QuestState.Unassigned;
        }

        trigger.questModel = model;

        listener.AddNewTrigger(trigger);

        return trigger;
    }
}
