/*
 * Runs the level start as a queue of steps. On some replays it adds a boost purchase popup, and it
 * puts off the life cost until the player actually starts playing. At start only the level's
 * failed state is saved. The base start modifications, the life sink event and the boost
 * controller's delayed modifications come later, once PlayerActuallyStartPlaying is true.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.scenarios;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class CatsStartScenario : BaseStartScenario
  {
    [SerializeField]
    [Header("Попап докупки бустов")]
    private string popupBoostBuy;
    [Header("SpriteMaterial")]
    [SerializeField]
    private Material spritesDefaultMat;

    /// <summary>
    /// Other code adds providers here. A provider added twice is kept once, and HashSet gives no
    /// fixed order between providers.
    /// </summary>
    public HashSet<IAdditionalBoostProvider> listOfAdditionalBoostsProviders = new HashSet<IAdditionalBoostProvider>();

    protected override void Awake()
    {
      if (spritesDefaultMat != null)
      {
        spritesDefaultMat.color = Color.white;
      }

      base.Awake();
    }

    /// <summary>
    /// The steps are enqueued in the order they run. The last one,
    /// WaitAndApplyDelayedModificationsOnFirstMove, is where the life is actually taken.
    /// </summary>
    protected override Queue<System.Action> MakeQueue()
    {
      Queue<System.Action> actionQueue = new Queue<System.Action>();
      actionQueue.Enqueue(HoldLoader);
      actionQueue.Enqueue(SetBg);
      actionQueue.Enqueue(LoadInGame);
      actionQueue.Enqueue(StopHoldingLoader);
      actionQueue.Enqueue(ShowInGame);
      actionQueue.Enqueue(SendStartLevelEvent);
      actionQueue.Enqueue(ApplyLvlStartModifications);
      actionQueue.Enqueue(ShowTargets);
      actionQueue.Enqueue(SendTargetsEvent);
      actionQueue.Enqueue(ShowBoostBuyPopup);
      actionQueue.Enqueue(FlyThroughSectors);
      actionQueue.Enqueue(StartInGame);
      actionQueue.Enqueue(PrepareBoostUsingQueue);
      actionQueue.Enqueue(UseBoosts);
      actionQueue.Enqueue(ShowGravityHint);
      actionQueue.Enqueue(StartLookingIfPlayerStartPlaying);
      actionQueue.Enqueue(ResumeInGame);
      actionQueue.Enqueue(WaitAndApplyDelayedModificationsOnFirstMove);
      return actionQueue;
    }

    /// <summary>
    /// Replaces the base start modifications with just a failed-state mark for the current level,
    /// so the level stays failed unless a later win writes completed, as PCWinScenario does. The
    /// base list is applied later in LooseLife.
    /// </summary>
    protected override List<UDModification> GetStartModifications()
    {
      List<UDModification> startModifications = new List<UDModification>();
      startModifications.AddRange(LvlUserData.createLvlStateModification(InGameCycleController.CurrentLvl.Id, LvlUserData.LVL_STATE_FAILED));
      return startModifications;
    }

    /// <summary>
    /// Opens the popup only when an active boost is available and ReplayTimes is odd and not 1: 3
    /// or 5 qualify, but 1, 2 or 4 do not. In every other case, including a missing user data
    /// manager, the step completes at once.
    /// </summary>
    protected void ShowBoostBuyPopup()
    {
      QUAVATRAUserDataManger userDataManager = gem.getUserDataManager() as QUAVATRAUserDataManger;
      if (userDataManager == null)
        OnActionCompleted();
      else if (userDataManager.IsAnyActiveBoostAvailable && InGameCycleController.CurrentLvl.ReplayTimes%2 == 1 && InGameCycleController.CurrentLvl.ReplayTimes != 1)
        Assets.Modules.utils.singletone.Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.OpenPopup(popupBoostBuy, null, OnBoostBuyPopupClosed);
      else
        OnActionCompleted();
    }

    /// <summary>
    /// StartBoostUsage is created empty if missing so the queue can be built. Provider boosts go
    /// after the passer's chosen boosts.
    /// </summary>
    protected override void PrepareBoostUsingQueue()
    {
      if (passer.StartBoostUsage == null)
        passer.StartBoostUsage = new List<string>();
      boostUsingQueue = BuildBoostStartUsinQueue(passer.StartBoostUsage);
      foreach (IAdditionalBoostProvider provider in listOfAdditionalBoostsProviders)
      {
        foreach (var abstractBoost in provider.GetAdditionalBoost())
        {
          boostUsingQueue.Add(abstractBoost);
        }
      }
      OnActionCompleted();
    }

    protected void OnBoostBuyPopupClosed(Popup sender)
    {
      OnActionCompleted();
    }

    /// <summary>
    /// Applies at once if the player has already started, otherwise polls every frame until they
    /// do.
    /// </summary>
    private void WaitAndApplyDelayedModificationsOnFirstMove()
    {
      if (PlayerActuallyStartPlaying)
      {
        ApplyDelayedStartModifications();
      }
      else
      {
        StartCoroutine(WaitForPlayerStartPlaying());
      }
    }

    private IEnumerator WaitForPlayerStartPlaying()
    {
      while (!PlayerActuallyStartPlaying)
      {
        yield return null;
      }
      ApplyDelayedStartModifications();
    }

    private void ApplyDelayedStartModifications()
    {
      Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController cycleController = InGameCycleController;
      if (cycleController == null)
      {
        return;
      }

      BoostSwitcher boostController = cycleController.BoostController;
      if (boostController == null)
      {
        return;
      }

      // Runs the life deduction, then the life sink event, then the delayed modifications. Nothing
      // is applied if either controller is missing.
      LooseLife();
      SendLifeSinkEvent();
      boostController.ApplyDelayedModifications();
    }

    private void LooseLife()
    {
      // Stored before the modifications are applied, so prevLifeValue holds the life count from
      // before the deduction.
      this.prevLifeValue = this.geModelManager.LifeResource.ResourceUserData.Value;
      List<UDModification> startModifications = base.GetStartModifications();
      gem.getUserDataManager().applayUDModifications(startModifications, true, false, false);
      if (passer.LastAppliedLevelStartModifications == null)
        passer.LastAppliedLevelStartModifications = new List<UDModification>();
      passer.LastAppliedLevelStartModifications.AddRange(startModifications);
      OnActionCompleted();
    }
  }
}
