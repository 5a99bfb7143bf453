/*
 * Queues activations of one serialized boost. SpawnAmulet is called by the circle progress view
 * and by the debug button; it activates the boost when idle and otherwise counts a pending spawn,
 * which a later deactivation replays.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.boosts.concreteBoosts;
using UnityEngine;

public class AccumulatableBoostController : MonoBehaviour
{

  [SerializeField] SetConcreteBlockGeneratorBoost throwingBoost;
  /// <summary>
  /// Pending activations requested while the boost was active; it is decremented only when above
  /// zero, so it never goes negative.
  /// </summary>
  int spawnsAwaiting;
  CatsCircleProgress progressView
  {
    get
    {
      return (CatsCircleProgress) SceneComponentProvider.GetComponent(typeof(CatsCircleProgress));
    }
  }

  void Awake()
  {
    throwingBoost.deactivateEventHandler += OnBoostDeactivate;
    progressView.Init(SpawnAmulet);
  }

  void OnBoostDeactivate(Boost boost)
  {
    if (spawnsAwaiting > 0)
    {
      spawnsAwaiting--;
      SpawnAmulet();
    }
  }

  void SpawnAmulet()
  {
    if(throwingBoost.isActive == false)
      throwingBoost.activate();
    else
      spawnsAwaiting++;
  }

  //Editor Test
  public void OnTestClick()
  {
    if (DebugModel.allowDebugTools)
    {
      SpawnAmulet();
    }
  }

  void OnDestroy()
  {
    throwingBoost.deactivateEventHandler -= OnBoostDeactivate;
  }
}
