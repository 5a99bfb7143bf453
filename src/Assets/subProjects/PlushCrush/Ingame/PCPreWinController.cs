using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCPreWinController : BasePreWinController
  {
    /// <summary>
    /// Returns false whenever a cycle controller is present, so the base action runs only when it
    /// is null.
    /// </summary>
    protected override bool StartAlternativeAction()
    {
      if (ingameCycleController != null)
        return false;
      return base.StartAlternativeAction();
    }
  }
}
