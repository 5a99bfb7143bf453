/*
 * Offers a paid cannon boost once the player is low on steps, then fires it across the grid. On
 * each step start, WaitForShot checks the step resource; ShowGun and WaitAndShow then wait until
 * the game is idle and no result has been decided. Next they pick a price, show the buy button and
 * cursor, tween the boost panel and show the first hint. A completed purchase or the free button
 * calls Shot, which locks rotation and skills and runs GunShoots; GunShoots damages nine cells and
 * their neighbours, then reports the boost used and complete. The offer is withdrawn when the game
 * finishes or a result is decided, and the hint stage persists in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using UnityEngine;
using System;

/**
 * BigGunController class.
 * 
 * Gun shot in predefined cell positions.
 * 
 */
public class BigGunController : Boost
{
	/// <summary>
	/// _bigGunPrefab becomes the cursor instance when the offer appears, and ShowGun does nothing
	/// without it; _bigGunShotPrefab is spawned at every shot position that holds a cell.
	/// </summary>
	[Header("BigGun Prefabs")]
	[SerializeField]
	private Transform _bigGunPrefab;
	[SerializeField]
	private Transform _bigGunShotPrefab;

	/// <summary>
	/// Activated when the offer appears and scaled in and out by tweens; MakePrice adds the
	/// purchase handler to its UIButton onClick.
	/// </summary>
	[SerializeField]
	[Header("Tween BuyButton")]
	private GameObject _buyButton;
	/// <summary>
	/// Portrait values are used when width / height &lt; 1, landscape values otherwise.
	/// </summary>
	[SerializeField]
	private Vector3 _buyButtonPortraitTweenTo;
	[SerializeField]
	private Vector3 _buyButtonLandscapeTweenTo;
	[SerializeField]
	private Vector3 _buyButtonPortraitScale;
	[SerializeField]
	private Vector3 _buyButtonLandscapeScale;
	/// <summary>
	/// Duration of the buy button's scale-in and scale-out tweens.
	/// </summary>
	[SerializeField]
	private float _buyButtonAppearance = 0.4f;

	[SerializeField]
	[Header("Tween BoostPanel")]
	private Transform _boostPanel;
	[SerializeField]
	private Vector3 _boostPanelPortraitTweenScaleTo;
	[SerializeField]
	private Vector3 _boostPanelPortraitTweenTo;
	[SerializeField]
	private Vector3 _boostPanelLandscapeTweenScaleTo;
	[SerializeField]
	private Vector3 _boostPanelLandscapeTweenTo;
	/// <summary>
	/// When false the panel is never moved, and ShowShotAnim goes straight to EndBackAnim instead
	/// of waiting for the return tween.
	/// </summary>
	[SerializeField]
	private bool _boostPanelIsAnim = true;
	/// <summary>
	/// Rest pose the panel returns to after a shot, and the point the cursor flies to when
	/// withdrawn; BoostPanelTweenFromCount fills it, and until then it holds the type's defaults.
	/// </summary>
	private Vector3 _boostPanelTweenFrom;
	private Vector3 _boostPanelScaleTweenFrom = Vector3.one;
	
	/// <summary>
	/// _tweenTime is both the panel tween duration and the delay before the buy button scales in;
	/// _tweenDelay holds the panel in its offer pose after a shot before it returns.
	/// </summary>
	[Header("Tween Time (Back)")]
	[SerializeField]
	private float _tweenTime = 0.6f;
	[SerializeField]
	private float _tweenDelay = 4.8f;

	[Header("Shot Time")]
	[SerializeField]
	private float _firstShotWait = 1.5f;
	[SerializeField]
	private float _betweenShotWait = 0.5f;
	
	/// <summary>
	/// Looked up through SceneComponentProvider on every access rather than cached, and null is
	/// handled by the checks below.
	/// </summary>
	protected Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController _inGameCycleController
	{
		get { return (Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController)); }
	}
	private InGameChangeRotation _inGameChangeRotation
	{
		get { return (InGameChangeRotation)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(InGameChangeRotation)); }
	}

	/// <summary>
	/// With the defaults, GunShotDuration is 1.5 + 0.5 * 3 = 3.0 seconds, so the reported duration
	/// is at least that.
	/// </summary>
	public override float BoostUsingDuration { get { return Mathf.Max(base.BoostUsingDuration, GunShotDuration); } }
	protected float GunShotDuration { get { return _firstShotWait + _betweenShotWait * 3; } }

	[Header("Hints")]
	[SerializeField]
	private GameObject _firstHint;
	[SerializeField]
	private GameObject _secondHint;
	[SerializeField]
	private	GameObject _hintHand;
	/// <summary>
	/// PlayerPrefs hint stage: absent means no hint seen yet, 1 means the first hint was shown, 2
	/// means the second was shown too.
	/// </summary>
	public const string _prefHintStr = "BigGunHint";

	[SerializeField]
	private UILabel _salePrice;
	[SerializeField]
	private UILabel _lastPriceLabel;
	[SerializeField]
	private BillingModule.BaseProductController _simplePrice;
	[SerializeField]
	private BillingModule.BaseProductController _gemsPrice;
	[SerializeField]
	private List<BillingModule.RealCurrencyProductController> _realPrices;
	/// <summary>
	/// When false, MakePrice skips the tiered pricing and uses the product controller on the buy
	/// button itself.
	/// </summary>
	[SerializeField]
	[Header("Sale")]
	private bool _isActiveSale = true;
	
	private Transform _boostCursor;
	/// <summary>
	/// _isShowGun is set once and never cleared, so the offer can appear only once per instance;
	/// _isShowGunNow stays true from display until EndBackAnim and lets ResolutionChange re-apply
	/// the offer layout.
	/// </summary>
	private bool _isShowGun = false;
	private bool _isShowGunNow = false;
	private Assets.Modules.utils.DeviceStatus.DeviceStatus _deviceStatus;
	
	protected override void Start()
	{
		base.Start();
		_deviceStatus = Assets.Modules.utils.DeviceStatus.DeviceStatus.Instance;
		if (_deviceStatus != null)
		{
			_deviceStatus.OnResolutionChange += ResolutionChange;
			// Called right away so the starting orientation is applied and the panel rest pose is
			// computed.
			ResolutionChange(_deviceStatus.Resolution);
		}
		if (_inGameCycleController != null)
		{
			_inGameCycleController.StartStep += WaitForShot;
			_inGameCycleController.CurrentInGameStateChangeEventHandler += OnCurrentInGameStateChangeEvent;
			_inGameCycleController.CurrentGameResultChangeEventHandler += OnCurrentInGameResultChangeEvent;
		}

		// The hint-closing handler is subscribed only when the first hint has not yet been seen in
		// any session.
		if (PlayerPrefs.HasKey(_prefHintStr) || _firstHint == null || _inGameCycleController == null)
			return;
		_inGameCycleController.CurrentGameResultChangeEventHandler += OnCurrentGameResultChangeEvent;
	}



	protected override void OnDestroy()
	{
		if (_deviceStatus != null)
		{
			_deviceStatus.OnResolutionChange -= ResolutionChange;
		}
		if (_inGameCycleController != null)
		{
			_inGameCycleController.StartStep -= WaitForShot;
			_inGameCycleController.CurrentGameResultChangeEventHandler -= OnCurrentInGameResultChangeEvent;
			_inGameCycleController.CurrentGameResultChangeEventHandler -= OnCurrentGameResultChangeEvent;
			_inGameCycleController.CurrentInGameStateChangeEventHandler -= OnCurrentInGameStateChangeEvent;
		}
		if(_gemsPrice != null)
		{
			_gemsPrice.PurchasingCompleted -= OnPurchasingCompleted;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Runs at every step start; for example, with 3 steps left a step resource has Amount 3, which
	/// triggers ShowGun. Repeat calls on later steps return early because of the _isShowGun guard.
	/// </summary>
	protected virtual void WaitForShot()
	{
		List<InGameResource> list = _inGameCycleController.CurrentInGameResources;

		foreach (InGameResource inGameResource in list)
		{
			InGameResourceStep inGameResourceStep = inGameResource as InGameResourceStep;
			if (inGameResourceStep == null)
			{
				continue;
			}
			if(inGameResourceStep.Amount <= 3)
			{
				ShowGun();
			}
		}
	}

	/// <summary>
	/// Waits _firstShotWait, then takes the nine fixed positions in list order, one shot per
	/// _betweenShotWait. Each shot gets its own Boost damage controller holding the cell and its
	/// neighbours, all damaged by 1. Null positions are skipped without a wait, and the coroutine
	/// calls GunShotEnd once the list is empty.
	/// </summary>
	private IEnumerator GunShoots()
	{
		yield return new WaitForSeconds(_firstShotWait);

		Assets.Scripts.inGame.grid.InGameGrid grid = _inGameCycleController.Grid;
		List<CellPosition> shotCells = new List<CellPosition>{ grid[7,7], grid[1,7], grid[4,7], grid[1,4], grid[7,4], grid[4,4], grid[4,1], grid[1,1], grid[7,1] };

		while (true)
		{
			if(shotCells.Count == 0)
			{
				GunShotEnd();
				yield break;
			}

			CellPosition shotCell = shotCells[0];
			shotCells.Remove(shotCell);

			if (shotCell == null)
			{
				continue;
			}

			Assets.scripts.inGame.blockChain.CellPositionDamagingController cellPosDmgController =
				_inGameCycleController.SubCellPositionDamagingControllerFactory.CreateCellPositionDamagingController(Assets.scripts.inGame.blockChain.DamageType.Boost);
			cellPosDmgController.AddCellPos(shotCell, false);


			// The shot effect appears only where a cell exists, but damage is still queued for the
			// position.
			if (shotCell.cell != null)
				Instantiate(_bigGunShotPrefab, shotCell.transform.localPosition, Quaternion.identity);

			int nAmount;
			// Only the first nAmount entries of the returned array are read.
			CellPosition[] cells = grid.GetNeighbourCellPositions(shotCell, out nAmount);

			for (int i = 0; i < nAmount; i++)
			{
				cellPosDmgController.AddCellPos(cells[i], false);
			}
			cellPosDmgController.Damage(1f);
			yield return new WaitForSeconds(_betweenShotWait);
		}
	}

	/// <summary>
	/// Reports the boost as used and then as complete to the Boost base, in that order.
	/// </summary>
	void GunShotEnd()
	{
		onUsing();
		onActionComplete();
	}

	#region Boost
	void ShowGun()
	{
		if (_isShowGun)
			return;

		if (_bigGunPrefab == null)
		{
			return;
		}
		_isShowGun = true;

		StartCoroutine(WaitAndShow());
	}

	/// <summary>
	/// Polls once per frame until the cycle is idle. If a result has been decided meanwhile, it
	/// gives up for good, because _isShowGun is already true.
	/// </summary>
	IEnumerator WaitAndShow()
	{
		while (_inGameCycleController.IsSomethingHappening())
			yield return null;

		if (_inGameCycleController.CurrentGameResult != Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult.unknown)
			yield break;

		SendShowEvent();
		MakePrice();
		_isShowGunNow = true;
		_isShowGun = true;

		_buyButton.SetActive(true);
		_boostCursor = Instantiate(_bigGunPrefab);

		ShowGunAnim();
		ShowFirstHint();
	}

	/// <summary>
	/// Orientation example: 1080 / 1920 = 0.5625 gives portrait targets. The buy button's scale-in
	/// is delayed by _tweenTime, so it starts as the panel tweens end.
	/// </summary>
	private void ShowGunAnim()
	{	
		var resolution = _deviceStatus.Resolution;

		if (resolution.x/resolution.y < 1f)
		{
			LeanTween.scale(_buyButton, _buyButtonPortraitScale, _buyButtonAppearance).setDelay(_tweenTime);
			if(!_boostPanelIsAnim)
				return;
			LeanTween.moveLocal(_boostPanel.gameObject, _boostPanelPortraitTweenTo, _tweenTime);
			LeanTween.scale(_boostPanel.gameObject, _boostPanelPortraitTweenScaleTo, _tweenTime);
		}
		else
		{
			LeanTween.scale(_buyButton, _buyButtonLandscapeScale, _buyButtonAppearance).setDelay(_tweenTime);
			if (!_boostPanelIsAnim)
				return;
			LeanTween.moveLocal(_boostPanel.gameObject, _boostPanelLandscapeTweenTo, _tweenTime);
			LeanTween.scale(_boostPanel.gameObject, _boostPanelLandscapeTweenScaleTo, _tweenTime);
		}
	}

	/// <summary>
	/// The panel's return waits _tweenDelay and then takes _tweenTime; EndBackAnim runs when the
	/// scale tween completes.
	/// </summary>
	private void ShowShotAnim()
	{
		LeanTween.scale(_buyButton, Vector3.zero, _buyButtonAppearance);

		if (!_boostPanelIsAnim)
		{
			EndBackAnim();
			return;
		}
		LeanTween.moveLocal(_boostPanel.gameObject, _boostPanelTweenFrom, _tweenTime).setDelay(_tweenDelay);
		LeanTween.scale(_boostPanel.gameObject, _boostPanelScaleTweenFrom, _tweenTime).setDelay(_tweenDelay).setOnComplete(EndBackAnim);
	}

	/// <summary>
	/// Reverses what Shot locked: rotation and boost skills. It also ends the offer-visible state,
	/// so ResolutionChange stops forcing the offer layout.
	/// </summary>
	private void EndBackAnim()
	{
		_buyButton.SetActive(false);
		_isShowGunNow = false;
		_deviceStatus.UnlockRotation();
		UnlockSkills();
		ShowSecondHint();
	}

	/// <summary>
	/// Rotation and the other boosts' skills stay locked from here until EndBackAnim. The cursor's
	/// animator switches to its shot state and mutes the "attention + pause" layer; then activate()
	/// runs, the shot coroutine starts and usage is tracked.
	/// </summary>
	void Shot()
	{
		_deviceStatus.LockRotation();
		LockSkills();

		Animator anim = _boostCursor.GetComponent<Animator>();
		anim.SetBool("showShot", true);
		anim.SetLayerWeight(anim.GetLayerIndex("attention + pause"), 0f);

		ShowShotAnim();
		activate();

		StartCoroutine(GunShoots());
		if (_inGameCycleController != null)
		{
			_inGameCycleController.EventsTracker.SendCannonUsageEvent();
		}
	}

	/// <summary>
	/// Withdraws the offer: the cursor flies to the panel rest pose and is destroyed, and the buy
	/// button scales to zero and is deactivated. If the cursor was never created, nothing happens,
	/// hints included.
	/// </summary>
	void BigGunGone()
	{
		if (_boostCursor == null)
		{
			return;
		}
		LeanTween.moveLocal(_boostCursor.gameObject, _boostPanelTweenFrom, _tweenTime).setOnComplete(delegate (){ Destroy(_boostCursor.gameObject); });
		LeanTween.scale(_buyButton, Vector3.zero, _buyButtonAppearance).setOnComplete(delegate () { _buyButton.SetActive(false); });

		CloseFirstHint();
		CloseSecondHint();
	}

	/// <summary>
	/// Gathers the skill model of every boost in the panel's BoostSwitcher; the HashSet drops
	/// duplicates. Nothing is locked if the panel has no switcher.
	/// </summary>
	void LockSkills()
	{
		Assets.scripts.inGame.boosts.BoostSwitcher boostSwitcher = _boostPanel.gameObject.GetComponent<Assets.scripts.inGame.boosts.BoostSwitcher>();
		if (boostSwitcher == null)
			return;

		HashSet<Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel> list = new HashSet<Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel>();
		foreach (Boost boost in boostSwitcher.boosts)
		{
			if (boost.skill == null)
				continue;

			list.Add(boost.skill);
		}
		boostSwitcher.lockSkill(list);
	}

	/// <summary>
	/// Mirror of LockSkills, run from EndBackAnim.
	/// </summary>
	void UnlockSkills()
	{
		Assets.scripts.inGame.boosts.BoostSwitcher boostSwitcher = _boostPanel.gameObject.GetComponent<Assets.scripts.inGame.boosts.BoostSwitcher>();
		if (boostSwitcher == null)
			return;

		HashSet<Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel> list = new HashSet<Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel>();
		foreach (Boost boost in boostSwitcher.boosts)
		{
			if (boost.skill == null)
				continue;

			list.Add(boost.skill);
		}
		boostSwitcher.unlockSkill(list);
	}
	#endregion Boost

	#region Buttons
	public void Skip()
	{
		BigGunGone();
	}
	/// <summary>
	/// Fires without any purchase.
	/// </summary>
	public void FreeButtonClick()
	{
		CloseFirstHint();
		Shot();
	}



	/// <summary>
	/// Called by the UI and by OnCurrentGameResultChangeEvent when a result is decided while this
	/// hint is open.
	/// </summary>
	public virtual void CloseSecondHint()
	{
		_secondHint.SetActive(false);
		_hintHand.SetActive(false);

		_deviceStatus.UnlockRotation();
		_inGameCycleController.TrySwitchAllControlls(false);
	}
	protected virtual void CloseFirstHint()
	{
		_firstHint.SetActive(false);
		_hintHand.SetActive(false);
		_deviceStatus.UnlockRotation();
	}
	
	/// <summary>
	/// Shown only while the PlayerPrefs stage is absent. The stage is saved as 1 at once, so the
	/// hint appears in one session only. It locks grid input and rotation, and the hand points at
	/// the buy button.
	/// </summary>
	protected virtual void ShowFirstHint()
	{
		if (PlayerPrefs.HasKey(_prefHintStr) || _firstHint == null)
			return;

		_inGameCycleController.GridInputController.AddLock(this);
		_deviceStatus.LockRotation();
		PlayerPrefs.SetInt(_prefHintStr, 1);
		PlayerPrefs.Save();
		_firstHint.SetActive(true);
		if(_hintHand == null)
		{
			return;
		}
		_hintHand.SetActive(true);
		Assets.scripts.inGame.blob.BlobComponents.HintPointer hintPointer = _hintHand.GetComponent<Assets.scripts.inGame.blob.BlobComponents.HintPointer>(); hintPointer.ShowClick(_buyButton.transform.position, true);
	}
	/// <summary>
	/// Requires stage 1 and advances it to 2, so this hint follows the first one exactly once.
	/// </summary>
	protected virtual void ShowSecondHint()
	{
		if (PlayerPrefs.GetInt(_prefHintStr) != 1 || _secondHint == null)
			return;

		_inGameCycleController.GridInputController.AddLock(this);
		_deviceStatus.LockRotation();
		PlayerPrefs.SetInt(_prefHintStr, 2);
		PlayerPrefs.Save();
		_secondHint.SetActive(true);
	}
	/// <summary>
	/// Chooses which price drives the buy button. With more than 50 gold, the gems product is used.
	/// Otherwise a tier is computed from the level's replay count and whether the player has ever
	/// spent money: tier 0 or below uses the simple price, and higher tiers use a real-money
	/// product.
	/// </summary>
	private void MakePrice()
	{
		if(!_isActiveSale == true)
		{
			BillingModule.BaseProductController simplePrice = _buyButton.GetComponent<BillingModule.BaseProductController>();
			simplePrice.PurchasingCompleted += OnPurchasingCompleted;
			return;
		}

		UIButton buyButton = _buyButton.GetComponent<UIButton>();
		int goldResource = getResourceAmount("gold");
		int saleNum;


		if (goldResource > 50)
		{
			_gemsPrice.gameObject.SetActive(true);
			_gemsPrice.PurchasingCompleted += OnPurchasingCompleted;
			buyButton.onClick.Add(new EventDelegate(_gemsPrice.TryPurchseProduct));

			return;
		}

		// Example: ReplayTimes 4 gives (4 - 1) % 5 = 3; if the player has spent money, that
		// becomes 2. ReplayTimes 1 gives 0, which means the simple price.
		saleNum = (_inGameCycleController.CurrentLvl.ReplayTimes - 1) % 5;

		Assets.scripts.Controllers.UserProfileControllers.UserProfileController userProfileController = Assets.scripts.Controllers.UserProfileControllers.UserProfileController.Instance;

		if (userProfileController.UserProfile.AmountMoneySpend > 0)
              saleNum--;


		if (saleNum <= 0)
		{
			_simplePrice.gameObject.SetActive(true);
			_simplePrice.PurchasingCompleted += OnPurchasingCompleted;
			buyButton.onClick.Add(new EventDelegate(_simplePrice.TryPurchseProduct));
			return;
		}

		_realPrices[saleNum].gameObject.SetActive(true);
		_realPrices[saleNum].PurchasingCompleted += OnPurchasingCompleted;
		buyButton.onClick.Add(new EventDelegate(_realPrices[saleNum].TryPurchseProduct));

		// The previous tier's price string is reduced to its first run of digits, e.g. "$4.99"
		// gives 4, and shown as the last price next to the sale price.
		string strLastPrice = (string)_realPrices[saleNum - 1].Product.GetProductPrice(typeof(string)).Value;	
		int lastPrice = int.Parse(System.Text.RegularExpressions.Regex.Match(strLastPrice, @"\d+").Value);
		_lastPriceLabel.text = lastPrice.ToString();
		string strPrice = (string)_realPrices[saleNum].Product.GetProductPrice(typeof(string)).Value;
		_salePrice.text = strPrice;
		_salePrice.gameObject.SetActive(true);
    }

	#endregion
	/// <summary>
	/// The replay count that MakePrice uses grows on each started state; a finished game withdraws
	/// the offer.
	/// </summary>
	private void OnCurrentInGameStateChangeEvent(Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState prevState,
		Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState currentState)
	{

		if (currentState == Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState.started)
		{
			_inGameCycleController.CurrentLvl.ReplayTimes++;
		}
		if (currentState == Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.InGameState.finished)
		{
			BigGunGone();
		}
	}

	/// <summary>
	/// Once any result is decided, the offer is withdrawn. If the first hint is still on screen,
	/// its stage key is deleted so the hint can show again next time.
	/// </summary>
	private void OnCurrentInGameResultChangeEvent(Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult prevState,
		Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult currentState)
	{
		if (currentState != Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult.unknown)
		{
			if (_firstHint != null && _firstHint.activeSelf)
			{
				PlayerPrefs.DeleteKey(_prefHintStr);
				_firstHint.SetActive(false);
			}
			BigGunGone();
		}
	}

	/// <summary>
	/// Reads the user's current value of the named resource through the GE manager's model lookup.
	/// </summary>
	private int getResourceAmount(string resource)
	{
		string resourceName = resource;

		AbstractGEManager gEManager = (AbstractGEManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
		var manager = (GEM.CommonGEModelManager)gEManager.getModelManager();
		var resourceModel = manager.getModelByName(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel), resourceName) as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;
		var recourceUserData = resourceModel.ResourceUserData;
		return recourceUserData.Value;
	}

	/// <summary>
	/// Sends the "bigGunGemsBought" event with the product name for any product. It then clears the
	/// buy button's onClick so the purchase cannot repeat, and fires the gun.
	/// </summary>
	private void OnPurchasingCompleted(BillingModule.BaseProductController productController)
	{
		UnityUtils.GameEventModule.GameEventManager gameEventManager = (UnityUtils.GameEventModule.GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(UnityUtils.GameEventModule.GameEventManager));
		UnityUtils.GameEventModule.GameEventsArgs eventArgs = new UnityUtils.GameEventModule.GameEventsArgs();

		eventArgs.SetArg("Type", "ResourceEvent");
		eventArgs.SetArg("productName", productController.Product.ProductName);
		eventArgs.SetArg("trackEmpty", true);
		eventArgs.SetArg("isRealCurency", false);
		gameEventManager.Notify(gameEventManager.RegisterGameEvent("bigGunGemsBought"), eventArgs, false);

		UIButton buyButton = _buyButton.GetComponent<UIButton>();
		buyButton.onClick.Clear();

		Shot();
	}
	private void SendShowEvent()
    {
		if(_inGameCycleController != null)
        {
			_inGameCycleController.EventsTracker.SendCannonShowEvent();
		}
    }
	#region ResolutionChanging

	/// <summary>
	/// Waits one frame, then copies the local position and scale of the element in
	/// InGameChangeRotation.RightElementsList whose name matches the panel's. That becomes the rest
	/// pose for return tweens; if any lookup fails, the old value stays.
	/// </summary>
	private IEnumerator BoostPanelTweenFromCount()
	{
		yield return null;

		if (_inGameCycleController == null)
			yield break;

		if (_inGameChangeRotation == null)
			yield break;

		if (!_boostPanelIsAnim)
			yield break;

		Transform boostPanelTransform = _inGameChangeRotation.RightElementsList.Find(x => (x.name.Equals(_boostPanel.name)));

		if(boostPanelTransform == null)
			yield break;

		_boostPanelTweenFrom = boostPanelTransform.localPosition;										
		_boostPanelScaleTweenFrom = boostPanelTransform.localScale;
	}

	

	/// <summary>
	/// Always recomputes the rest pose. While the offer is shown, it also snaps the button and
	/// panel to the new orientation's targets without tweening. A square screen (ratio 1) counts as
	/// landscape here.
	/// </summary>
	private void ResolutionChange(Vector2 resolution)
	{
		var d = resolution.x/resolution.y;
		StartCoroutine(BoostPanelTweenFromCount());
		if (!_isShowGunNow)
			return;
		if (d < 1)
		{
			_buyButton.transform.localScale = _buyButtonPortraitScale;
			if (!_boostPanelIsAnim)
				return;
			_boostPanel.transform.localPosition = _boostPanelPortraitTweenTo;
			_boostPanel.transform.localScale = _boostPanelPortraitTweenScaleTo;
		}
		else
		{
			_buyButton.transform.localScale = _buyButtonLandscapeScale;
			if (!_boostPanelIsAnim)
				return;
			_boostPanel.transform.localPosition = _boostPanelLandscapeTweenTo;
			_boostPanel.transform.localScale = _boostPanelLandscapeTweenScaleTo;
		}
	}
	#endregion

	/// <summary>
	/// Subscribed only when the first hint was unseen at Start. When a result is decided, it closes
	/// the second hint if it is open.
	/// </summary>
	private void OnCurrentGameResultChangeEvent(Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult prevGameResult,
		Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult currentGameResult)
	{
		if (currentGameResult != Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult.unknown)
		{
			if(_secondHint.activeSelf)
				CloseSecondHint();
		}
	}
}
