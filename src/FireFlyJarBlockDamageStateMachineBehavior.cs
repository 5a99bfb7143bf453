/*
 * Animator hook for the jar's damage state. On entry it reports the state's length to the scene's
 * cycle controller through ConfirmActivityFor, and on exit it calls AnimEnd on the jar view of the
 * same object.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class FireFlyJarBlockDamageStateMachineBehavior : StateMachineBehaviour
{
  BaseInGameCycleController inGameCycleController
  {
    get { return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)); }
  }

  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    if(inGameCycleController != null)
      inGameCycleController.ConfirmActivityFor(stateInfo.length);
  }

  public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    var fireFlyView = animator.GetComponent<FireflyJarBlockView>();
    fireFlyView.AnimEnd();
  }
}
