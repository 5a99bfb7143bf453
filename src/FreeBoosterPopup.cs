/*
 * Grants a free booster when the popup hides. InitPopup must run first: it resolves the booster's
 * resource model from the cached model manager, stores the amount and level, and formats the
 * label. On hide, the amount is added to that resource, a fortuneReward resource event is sent,
 * and a PlayerPrefs flag keyed by resource name plus level is set to 1.
 */
using UnityEngine;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityUtils.GameEventModule;

public class FreeBoosterPopup : BaseNGUIPopup 
{
    [SerializeField] protected UILabel label;

    protected Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel _resourceModel;
    protected int _amount;
    protected string _lvlOfAppearance;

    protected AbstractGEManager _gem;
    protected GEM.CommonGEModelManager _mm;

    protected FreeBoosterType _boosterType;

    protected override void Awake() 
    {
        // InitPopup relies on the model manager cached here to find the booster's resource model.
        _gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
        _mm = _gem.getModelManager() as GEM.CommonGEModelManager;

        base.Awake ();
    }

    public void InitPopup(FreeBoosterType bt, int a, string lvl)
    {
        _boosterType = bt;
        _resourceModel = _boosterType.GetResourceModel(_mm);
        _amount = a;
        _lvlOfAppearance = lvl;

        UpdateLabelText();
    }

    protected override void onHide (PopupState prevState, bool isSilent)
    {
        // Every hide grants the booster, whatever closed the popup.
        GiveFreeBooster();

        base.onHide (prevState, isSilent);
    }

    void UpdateLabelText()
    {
        // The label's current text serves as the template: {0} receives the amount and {1} the
        // localized booster name, and the result replaces the template.
        label.text = string.Format(label.text, _amount.ToString(), _boosterType.LocalizationString);
    }

    void GiveFreeBooster()
    {
        _gem.getUserDataManager().applayUDModifications(_resourceModel.ResourceUserData.CreateModificationByValue(_amount));

        var gameEventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
        var args = new GameEventsArgs();
        args.SetArg("Type", "ResourceEvent");
        args.SetArg("flowType", "source");
        args.SetArg("itemType", "continuity");
        args.SetArg("itemId", "freeResource");
        args.SetArg("resourceCurrency", _resourceModel.Name);
        args.SetArg("amount", _amount.ToString());
        gameEventManager.Notify(gameEventManager.RegisterGameEvent("fortuneReward"), args);

        // The key joins the resource name and the level string with no separator.
        PlayerPrefs.SetInt(_boosterType.resourceName + _lvlOfAppearance, 1);
    }
}
