/*
 * Lobby scenario step that runs the action of an unused "gift" deep link taken from the deep links
 * manager. The step can run when the manager exists and returns such a model, and it succeeds when
 * TryExecuteDeepLinkAction returns non-null.
 */
using Assets.Scripts.Lobby;
using Assets.Modules.utils.singletone;

namespace DeepLinks
{
  public class GiftDeepLinkScenarioItem : AbstractScenarioItem
  {
    private DeepLinksManager DeepLinksManager
    {
      get { return ComponentProvider.GetProviderComponent(typeof(DeepLinksManager)) as DeepLinksManager; }
    }

    public override bool TryExecute()
    {
      // Looks up the model once and skips the base CheckCondition-then-Execute sequence, so the
      // result reflects whether the action itself ran.
      return ExecuteGiftAction(GetApplicableModel());
    }

    public override bool CheckCondition()
    {
      return GetApplicableModel() != null;
    }

    public override void Execute()
    {
      ExecuteGiftAction(GetApplicableModel());
    }

    private DeepLinkModel GetApplicableModel()
    {
      var deepLinksManager = DeepLinksManager;
      if (deepLinksManager == null)
      {
        return null;
      }
      return deepLinksManager.GetNotUsedDeepLinkModel("gift");
    }

    private bool ExecuteGiftAction(DeepLinkModel deepLinkModel)
    {
      if(deepLinkModel == null)
      {
        return false;
      }
      return DeepLinksManager.TryExecuteDeepLinkAction(deepLinkModel) != null;
    }
  }
}
