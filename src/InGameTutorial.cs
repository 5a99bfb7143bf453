/*
 * Base tutorial overlay. Start stores the scene's cycle controller and calls
 * TrySwitchAllControlls(true); AnimationEnd calls it with false and hides the overlay. Subclasses
 * must call base.Start, since AnimationEnd uses the stored controller.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.gridElement.blocks.view;

public class InGameTutorial : MonoBehaviour
{
  protected BaseInGameCycleController inGameCycleController;

  protected virtual void Start()
  {
    inGameCycleController = (BaseInGameCycleController) SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
    inGameCycleController.TrySwitchAllControlls(true);
  }

  public virtual void AnimationEnd()
  {
    inGameCycleController.TrySwitchAllControlls(false);

    gameObject.SetActive(false);
  }
}
