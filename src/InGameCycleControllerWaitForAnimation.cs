/*
 * Animator state hook that passes the entered state's length to the scene's cycle controller
 * through ConfirmActivityFor, and does nothing when no controller is registered.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;

public class InGameCycleControllerWaitForAnimation : StateMachineBehaviour
{
  BaseInGameCycleController inGameCycleController
  {
    get { return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)); }
  }

  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    if (inGameCycleController != null)
      inGameCycleController.ConfirmActivityFor(stateInfo.length);
  }
}
