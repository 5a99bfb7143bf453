/*
 * Extends QuestTrigger so it fires only while a quest scene is active, deferring a fire requested
 * elsewhere until the active scene changes to a quest scene. After a successful fire,
 * OnTriggerFiredHandler receives the trigger and its once flag. TryStart adds gates ahead of the
 * base start: the quest must be unassigned and present in the database, its parent quest must be
 * CanBeDone, the user level must reach RequiredLevel, and every parent transition source in the
 * current focus group must allow starting the next quest.
 */
using Assets.modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;
using Assets.Scripts.Lobby;
using UnityEngine.SceneManagement;

public class QuestTriggerExtended : QuestTrigger
{
    public Action<QuestTrigger, bool> OnTriggerFiredHandler;

    private bool fireOnLoad;

    private static GameSettings gameSettings
    {
        get
        {
            return ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;
        }
    }

    private static bool IsSceneLobby
    {
        get
        {
            return DialogueManager.QuestSceneManager.CurrentSceneIsQuestScene;
        }
    }

    public override void Fire()
    {
        if (!IsSceneLobby)
        {
            // Remembers the request so OnActiveSceneChanged can replay it.
            fireOnLoad = true;
            return;
        }

        base.Fire();

        if (OnTriggerFiredHandler != null)
        {
            OnTriggerFiredHandler(this, once);
        }
    }

    private void Awake()
    {
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
        fireOnLoad = false;
    }

    private void OnActiveSceneChanged(Scene scene, Scene anotherScene)
    {
        if (!fireOnLoad || !IsSceneLobby)
        {
            return;
        }

        // Cleared before Fire so the replay happens once; Fire checks the scene again.
        fireOnLoad = false;
        Fire();
    }

    public override void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }

    public override void TryStart(Transform actor)
    {
        if (!QuestLog.IsQuestUnassigned(questName))
        {
            return;
        }

        Quest quest = selectedDatabase.GetQuest(questName);

        if (quest == null)
        {
            return;
        }

        // Quests with no parent name skip this gate.
        if (!string.IsNullOrEmpty(quest.parentQuestName) &&
            QuestLog.GetQuestState(quest.parentQuestName) != QuestState.CanBeDone)
        {
            return;
        }

        int reqLvl = quest.RequiredLevel;
        // A required level of 0 or less disables the level check.
        if (reqLvl > 0)
        {
            AbstractGEManager gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            AbstractGEUserDataManager udm = gem.getUserDataManager();
            int lvl = udm.GetUserLevel();
            if (lvl < reqLvl)
            {
                return;
            }
        }

        for (int i = 0; i < quest.questModel.parentTransitions.Count; i++)
        {
            Quest questsource = selectedDatabase.GetQuest(quest.questModel.parentTransitions[i].src);
            // Parent sources outside the effective focus group are ignored; any remaining one that
            // cannot start the next quest blocks the start.
            if (!questsource.questModel.HasFocusGroup(DialogueFactoriesController.fgID))
            {
                continue;
            }
            if (!questsource.CanStartNextQuest)
            {
                return;
            }
        }

        base.TryStart(actor);
    }
}
