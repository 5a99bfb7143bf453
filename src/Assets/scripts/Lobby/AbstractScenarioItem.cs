/*
 * Base for lobby scenario steps: a step reports whether it may run through CheckCondition and does
 * its work in Execute, and TryExecute chains the two. Subclasses raise ReadyForExecutionEvent to
 * tell listeners they can now run. Static helpers check Dialogue System quests against the user's
 * star count, which is read from the rum resource of the game model manager.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl;
using GEM;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

namespace Assets.Scripts.Lobby
{
  public abstract class AbstractScenarioItem : MonoBehaviour
  {
    public event System.Action<AbstractScenarioItem> ReadyForExecutionEvent;

    public virtual bool CheckCondition() { return false; }
    public virtual void Execute() { }

    protected static int UserStars
    {
      get
      {
        var geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
        var geModelManager = (CommonGEModelManager) geManager.getModelManager();
        var rum = geModelManager.RumResource;
        // Returns -1 when the rum resource is absent, so CanQuestBeDone fails even for a quest
        // that needs 0 stars.
        return rum != null ? rum.ResourceUserData.Value : -1;
      }
    }

    public virtual bool TryExecute()
    {
      if(!CheckCondition())
      {
        return false;
      }
      Execute();
      return true;
    }

    protected void OnReadyForExecutionEvent()
    {
      if (ReadyForExecutionEvent != null)
      {
        ReadyForExecutionEvent(this);
      }
    }

    protected static bool CanQuestBeDone(PixelCrushers.DialogueSystem.Quest quest)
    {
      if (quest == null || PixelCrushers.DialogueSystem.QuestLog.GetQuestState(quest.Name) != PixelCrushers.DialogueSystem.QuestState.CanBeDone)
      {
        return false;
      }
      // Example: with 5 stars and 3 required, 5 - 3 = 2, so the quest can be done.
      return UserStars - quest.RequiredStars >= 0;
    }

    protected static bool CanQuestBeDone(string questName)
    {
      var quest = PixelCrushers.DialogueSystem.DialogueManager.MasterDatabase.GetQuest(questName);
      return CanQuestBeDone(quest);
    }
  }
}
