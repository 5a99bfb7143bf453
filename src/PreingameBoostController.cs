/*
 * Drives a pre-game boost button tied to a named resource model. It shows the owned amount, hides
 * the purchase button and price once any amount is owned, and toggles whether the boost will be
 * used. BoostUsage is the shared state: every assignment refreshes the button visuals and raises
 * BoostUsageChanged, even when the value is unchanged. Start subscribes to the resource's
 * value-change event, and any change to the resource is handled as a purchase.
 */
using UnityEngine;
using System;
using System.Collections;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.scripts.inGame.blob.BlobComponents;
using Assets.scripts.JewelBay.lobby;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

public class PreingameBoostController : MonoBehaviour
{

    public string _resourceName;
    [SerializeField]
    string _activeBgSpriteName = "btn_green";
    [SerializeField]
    string _inactiveBgSpriteName = "btn_blue";

    [SerializeField]
    NGUIResourceView _resourceView;
    [SerializeField]
    UIButton _resourceBackground;
    [SerializeField]
    UILabel _activeLabel;
    public GameObject PurchaseButton;
    public UISprite animatedIcon;
    [SerializeField]
    GameObject BoostPrice;

    [SerializeField]
    int _recounterMultiplier = 1;

    bool _boostUsage;

    ResourceModel resourceModel;

    public event Action<PreingameBoostController> BoostUsageChanged;
    public PreingameBoostHighlightEffect highlighEffect; 

    public string ResourceName
    {
        get
        {
            return _resourceName;
        }
    }

    /// <summary>
    /// The setter has no equality check, so assigning the same value still re-applies the sprites
    /// and notifies listeners, which makes it a way to force a refresh.
    /// </summary>
    public bool BoostUsage
    {
        get
        {
            return _boostUsage;
        }
        set
        {
            _boostUsage = value;
            ActivateDisactivate();
            if (BoostUsageChanged != null)
                BoostUsageChanged(this);
        }
    }

    public void OnPurchase()
    {
        // Refreshes the shown count, marks the boost as used and hides the purchase UI. It also
        // runs through ResourceValueChange on any change to the resource.
        _resourceView.ResourceCount = GetResourceAmount();
        BoostUsage = true;
        DisablePurchase();
    }

    public void OnEnableClick()
    {
        BoostUsage = !BoostUsage;

        Singleton<AudioManager>.Instance.SoundController.Play("amuletClick", transform.position);
    }

    void Start()
    {
        resourceModel = GetResourceModel();
        resourceModel.ResourceUserData.ValueChangedEvent += ResourceValueChange;

        Initialize();
    }

    void OnDestroy()
    {
        if (resourceModel != null)
            resourceModel.ResourceUserData.ValueChangedEvent -= ResourceValueChange;
    }

    public void ReInitialize()
    {
        Initialize();
    }

    public void SwitchCheckMark(bool val)
    {
        _activeLabel.gameObject.SetActive(val);
        _resourceView.gameObject.SetActive(!val);
    }

    void Initialize()
    {
        int amount = GetResourceAmount();
        _resourceView.ResourceCount = amount;
        
        CheckPurchaseAvaliability(amount);
    }

    void CheckPurchaseAvaliability(int amount)
    {
        // A zero or negative amount leaves the purchase UI and usage untouched. A positive amount
        // hides the purchase UI and resets usage to false, so reinitializing after a stock change
        // deselects the boost.
        if (amount <= 0)
            return;

        DisablePurchase();
        BoostUsage = false;
    }

    public void DisablePrice()
    {
        if (BoostPrice == null)
            return;
        BoostPrice.SetActive(false);
    }

    public void StartRemoveSelectionCoroutine()
    {
        // Unity's overloaded equality makes this true for a destroyed component, so a delayed call
        // on a removed button returns instead of starting a coroutine.
        if (this == null) 
            return;

        StartCoroutine(RemoveSelectionCoroutine());
    }

    IEnumerator RemoveSelectionCoroutine()
    {
        // Clears usage now and again on the next frame, overriding anything that set it in
        // between.
        BoostUsage = false;
        yield return null;
        BoostUsage = false;
    }

    void DisablePurchase()
    {
        if (PurchaseButton != null)
        {
            PurchaseButton.SetActive(false);
        }
        DisablePrice();
    }

    protected virtual void ActivateDisactivate()
    {

        bool active = BoostUsage;
        if (_activeLabel != null)
        {
            _activeLabel.gameObject.SetActive(active);
            _resourceView.gameObject.SetActive(!active);
        }
        // All four button-state sprites get the same name, so the background looks the same when
        // hovered, pressed or disabled.
        string newSpriteName = active ? _activeBgSpriteName : _inactiveBgSpriteName;
        _resourceBackground.disabledSprite = newSpriteName;
        _resourceBackground.hoverSprite = newSpriteName;
        _resourceBackground.pressedSprite = newSpriteName;
        _resourceBackground.normalSprite = newSpriteName;
    }

    GEM.CommonGEModelManager GetModelManager()
    {
        AbstractGEManager gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        return gem.getModelManager() as GEM.CommonGEModelManager;
    }

    ResourceModel GetResourceModel()
    {
        GEM.CommonGEModelManager cgm = GetModelManager();
        return (ResourceModel)cgm.getModelByName(typeof(ResourceModel), _resourceName);
    }

    int GetResourceAmount()
    {
        ResourceModel rm = GetResourceModel();
        if (rm == null)
            return 0;
        // Integer division: a stored value of 7 with a multiplier of 3 shows 2. A missing model
        // reads as 0.
        int ret = rm.ResourceUserData.Value / _recounterMultiplier;
        return ret;
    }

    void ResourceValueChange(int value)
    {
        // The new value passed in is ignored, because OnPurchase re-reads the amount from the
        // model.
        OnPurchase();
    }

}
