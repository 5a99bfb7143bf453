/*
 * Chooses, on Start, one of three ways to feed a character before a level, and records the chosen
 * index in activeFood. The first choice is any owned food, checked from food3 down to food1, which
 * shows the eat button. Failing that, it picks the highest-index gold product the current gold can
 * cover, which shows the gold button. Otherwise it falls back to a real-money offer. Each click
 * buys the product at activeFood, plus the matching eat product for the gold and real-money paths,
 * then calls TryStartLevel. TryStartLevel either loads the level stored by SetLevelModel, opens
 * the energy popup once, or closes.
 */
using System.Collections.Generic;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.JewelBay.inGame;
using Assets.scripts.Models.UserProfile;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using BillingModule;
using GEM;
using Bonuses;
using UnityEngine;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

public class CatsEatFoodPopupController : BaseNGUIPopup
{
	[SerializeField] private List<GameObject> FoodIcons;
	[SerializeField] private UIButton buttonEat;
    [SerializeField] private UIButton buttonBuyGold;
    [SerializeField] private UIButton buttonBuyReal;
    [SerializeField] private List<BaseProductController> productControllersEat;
    [SerializeField] private List<BaseProductController> productControllersGold;
    [SerializeField] private List<BaseProductController> productControllersBuy;
    [SerializeField] private string getEnergyPopup;
    [SerializeField] private UILabel priceLabelFree;
    [SerializeField] private List<GameObject> priceLabelGold;
    [SerializeField] private UILabel priceLabelBuy;
	[SerializeField] private GameObject rubyIcon;

    /// <summary>
    /// Public read-only flag. It becomes true only once TryStartLevel has begun loading a level.
    /// </summary>
    public bool IsLevelStarting {get; private set;}
    private AbstractGEManager geManager;
    private CommonGEModelManager mManager;
    /// <summary>
    /// Index shared by FoodIcons, priceLabelGold and the three product controller lists. It is set
    /// exactly once in Start.
    /// </summary>
    private int activeFood;
    private const string goldName = "gold";
    private LvlModel levelModel;
    private bool openResourcePopup;
	
	protected override void Start()
    {
        base.Start();
        IsLevelStarting = false;
        InitResourseManager ();
        // Counts down so the largest food index the player owns wins. i = 2 checks "food3" first.
        for (int i = 2; i >= 0; i--)
        {
            int foodAmount = GetResourceAmount("food"+(i+1).ToString());
            if (foodAmount>0)
            {
                FoodIcons[i].SetActive(true);
                activeFood = i;
                buttonEat.gameObject.SetActive(true);
                priceLabelFree.gameObject.SetActive(true);
                // Returning here keeps the gold and real-money branches from also showing their
                // buttons.
                return;
            }
        }
	    int goldAmount = GetResourceAmount(goldName);
	    for (int i = 2; i >= 0; i--)
	    {
	        UDModification modif =
	            productControllersGold[i].Product.inGameCurrencyModifications.Find(x => x.model_name_id == goldName);
	        int? resultAmount = goldAmount + modif.field_delta;
	        if (resultAmount != null && resultAmount >= 0)
	        {
	            activeFood = i;
	            FoodIcons[i].SetActive(true);
	            buttonBuyGold.gameObject.SetActive(true);
	            priceLabelGold[activeFood].SetActive(true);
	            productControllersGold[activeFood].gameObject.SetActive(true);
	            return;
	        }
	    }
	    UserProfileController profileController = Singleton<UserProfileController>.Instance;
        // Players with any money spent get the offer at index 1, and everyone else gets index 0.
        if (profileController.UserProfile.AmountMoneySpend>0)
        {
            FoodIcons[1].SetActive(true);
            activeFood = 1;
        }
        else
        {
            FoodIcons[0].SetActive(true);
            activeFood = 0;
        }
        buttonBuyReal.gameObject.SetActive(true);
	    priceLabelBuy.gameObject.SetActive(true);
    }

    void InitResourseManager()
    {
        geManager =
            (AbstractGEManager)
            Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

        mManager = (CommonGEModelManager)geManager.getModelManager();
    }

    /// <summary>
    /// Reads the player's current value of the named ResourceModel.
    /// </summary>
    int GetResourceAmount(string resourceName)
    {
        ResourceModel resource =
            mManager.getModelByName(
                typeof(ResourceModel), resourceName)
            as ResourceModel;
        return resource.ResourceUserData.Value;
    }
    
    void TryStartLevel()
    {
        // With no level set, or once the energy popup has been opened, the popup simply closes.
        if (levelModel == null || openResourcePopup)
        {
            onCloseButton();
            return;
        }
        // Lives are checked against the stored level before loading.
        bool hasLifes = CatsSceneLoader.CheckLifeResources(levelModel);
        if (hasLifes)
        {
            GameSceneLoader.GetInstance().LoadLevel(levelModel, true);
            IsLevelStarting = true;
            onCloseButton();
        }
        else
        {
            // Setting the flag makes the next TryStartLevel call, for example from OnClose, close
            // the popup instead of opening the energy popup again.
            openResourcePopup = true;
            PopupManager.Instance.OpenPopup(getEnergyPopup);
        }
    }

    public void SetLevelModel(LvlModel _lvlModel)
    {
        levelModel = _lvlModel;
    }

	public void OnEatClick()
	{
		productControllersEat[activeFood].TryPurchseProduct();
		TryStartLevel();
	}
	
	/// <summary>
	/// Buys the gold-priced product first, then the eat product at the same index, then tries to
	/// start the level.
	/// </summary>
	public void OnGoldClick()
	{
        productControllersGold[activeFood].TryPurchseProduct();
        productControllersEat[activeFood].TryPurchseProduct();
        TryStartLevel();
    }
	
	/// <summary>
	/// Same sequence as OnGoldClick, using the real-money product.
	/// </summary>
	public void OnBuyClick()
	{
        productControllersBuy[activeFood].TryPurchseProduct();
        productControllersEat[activeFood].TryPurchseProduct();
        TryStartLevel();
    }


    /// <summary>
    /// Closing still goes through TryStartLevel, so a level can start from the close button.
    /// </summary>
    public void OnClose()
    {
        TryStartLevel();
    }
}
