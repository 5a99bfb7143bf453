/*
 * Drives a spin-the-wheel popup. Starting a spin disables the buttons and shows a blocker. The
 * wheel control then rotates and raises SpinCompleted with the landed index. OnSpinCompleted
 * consumes a wheelSpin resource and treats the segment as a loss, a free spin or a prize,
 * depending on its product name. Prizes are looked up as products and granted either through a
 * product controller purchase or by applying the product's modifications. The wheelSpin resource
 * decides whether the free or the pay button shows, and each spin spent and each prize granted is
 * reported as a game event.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.NotificationManager;
using UnityEngine;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using GEM;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.Controllers.PushNotifications;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls;
using UnityUtils.GameEventModule;
using BillingModule;

namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup
{
	public class WheelOfFortune : MonoBehaviour 
	{
		[Header("Wheel of fortune fields")]
		public BaseProductController SpinProductController;

		public BaseProductController _rewardProductController;

		public WheelOfFortuneControl _wheelControl;
		public UIButton _freeSpinButton;
		public UIButton _paySpinButton;
		public WheelOfFortuneRewardView _rewardView;
		public GameObject blocker;
		/// <summary>
		/// Segments in wheel order. The index raised by SpinCompleted selects one, and its product
		/// string decides between a loss, a free spin or a product to grant.
		/// </summary>
		public WheelReward[] _wheelRewards;

		/// <summary>
		/// Product names compared against the landed segment to tell a loss or a free spin from a
		/// real prize.
		/// </summary>
		public string _loseRewardProduct = "FAIL";
		public string _freeSpinRewardProduct = "FREE_SPIN";

		protected GameObject _currentWheelMessage;
		protected AbstractGEManager _geManager;
		protected AbstractGEModelManager _modelManager;
		protected ResourceModel _wheelResourceModel;
		protected PushNotificationManager _notificationManager;
		protected PushNotification _freeSpinNotification;

		public virtual void StartWheel()
		{
			// The free-spin notification is registered only when a spin starts while the free
			// button is shown.
			if(_freeSpinButton.gameObject.activeSelf && _freeSpinButton.isActiveAndEnabled)
			{
				RegisterNotification();
			}
			SwitchButtons(false);
			_rewardView.HideAllRewards();
			_rewardView.HideIntroMessage();
			blocker.SetActive(true);
			// The result arrives later through SpinCompleted and is handled by OnSpinCompleted,
			// which lifts the blocker.
			_wheelControl.Rotate();
		}

		protected virtual void Start()
		{
			// Without a wheel control nothing else is set up or subscribed.
			if(_wheelControl == null)
			{
				Debug.LogError("wheel control is null");
				return;
			}
			if(_rewardView == null)
			{
				Debug.LogError("reward view is null");
			}
			_wheelControl.Setup(_wheelRewards);
			_wheelControl.SpinCompleted += OnSpinCompleted;
			if(SpinProductController != null)
			{
				SpinProductController.PurchasingCompleted += OnSpinPurchaseComplete;
			}
			_geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
			_modelManager = _geManager.getModelManager();
			// Must be looked up before the SwitchButtons(true) call below, which reads it through
			// CheckFreeSpin.
			_wheelResourceModel = _modelManager.getModelByName(typeof(ResourceModel), "wheelSpin") as ResourceModel;
			SwitchButtons(true);
			_rewardView.HideAllRewards();
			_rewardView.ShowIntroMessage();
		}

		protected virtual void CheckFreeSpin()
		{
			// Exactly one of the two buttons is shown: free while at least one wheelSpin is held,
			// pay otherwise.
			bool haveFreeSpins = 
				(_wheelResourceModel.ResourceUserData.Value > 0);
			_freeSpinButton.gameObject.SetActive(haveFreeSpins);
			_paySpinButton.gameObject.SetActive(!haveFreeSpins);
		}

		protected virtual void OnSpinPurchaseComplete(BaseProductController controller)
		{
			// The wheel starts only if the purchase left at least one wheelSpin to use.
			if(_wheelResourceModel.ResourceUserData.Value > 0)
			{
				StartWheel();
			}
		}

		protected virtual void OnDestroy()
		{
			_wheelControl.SpinCompleted -= OnSpinCompleted;
			if(SpinProductController)
			{
				SpinProductController.PurchasingCompleted -= OnSpinPurchaseComplete;
			}
		}

		protected virtual void OnSpinCompleted(int reward)
		{
			// The spin is paid for when it ends, not when it starts.
			ApplySpinModification();

			blocker.SetActive(false);
			// On a negative index the buttons are not switched back on, so they stay disabled.
			if(reward < 0)
			{
				DebugConsole.Log("Wheel reward index is less than 0");
				return;
			}

			SwitchButtons(true);
			// Example: a segment whose product equals _loseRewardProduct goes to OnLose. Any name
			// other than the two marker names is granted as a prize.
			if( _wheelRewards[reward].product == _loseRewardProduct)
			{
				OnLose();
			}
			else if(_wheelRewards[reward].product == _freeSpinRewardProduct )
			{
				OnFreeSpinWin();
			}
			else
			{
				OnWin(reward);
			}
		}

		protected virtual void ApplySpinModification()
		{
			// Comparing the value before and after the skill-use modifications gives the amount
			// spent; for example, 3 then 2 reports 1.
			int preModificationVal = _wheelResourceModel.ResourceUserData.Value;
			_geManager.getUserDataManager().applayUDModifications(_wheelResourceModel.ResourceUserData.CreateeModificationsOnSkillUsing(),true, false, false);
			SendSpinModificationEvent(preModificationVal - _wheelResourceModel.ResourceUserData.Value);
		}

		protected virtual void OnLose()
		{
			_rewardView.ShowLoseMessage();
		}

		protected virtual void OnWin(int reward)
		{
			// ApplyReward returns early if the product is missing, but the win message is still
			// shown.
			ApplyReward(reward);
			_rewardView.ShowWinMessage(_wheelRewards[reward]);
		}

		protected virtual void OnFreeSpinWin()
		{
		}

		protected virtual void ApplyReward(int reward)
		{
			ProductModel rewardProduct = _geManager.getModelManager().getModelByName(typeof(ProductModel),_wheelRewards[reward].product) as ProductModel;
			if(rewardProduct == null)
			{
				Debug.LogError(string.Format("product is null, name: {0}", _wheelRewards[reward].product));
				return;
			}

			// Falls back to applying modifications when the segment asks for the controller but
			// none is assigned.
			if(_wheelRewards[reward].useProductController && _rewardProductController != null)
			{
				ApplyRewardByController(rewardProduct);
			}
			else
			{
				ApplyRewardByModification(rewardProduct);
			}
		}

		protected virtual void ApplyRewardByController(ProductModel rewardProduct)
		{
			SendPrizeEvent(rewardProduct);
			// The shared controller is pointed at this product each time, before the purchase
			// attempt.
			_rewardProductController.Product = rewardProduct;
			_rewardProductController.TryPurchseProduct();
		}

		protected virtual void ApplyRewardByModification(ProductModel rewardProduct)
		{
			SendPrizeEvent(rewardProduct);
			_geManager.getUserDataManager().applayUDModifications(rewardProduct.ApplicableModifications,true, false, false);
		}

		protected virtual void SwitchButtons(bool isActive)
		{
			// Visibility is recomputed only when re-enabling; disabling leaves the current buttons
			// in place.
			if(isActive)
			{
				CheckFreeSpin();
			}

			if(_freeSpinButton.gameObject.activeSelf)
			{
				_freeSpinButton.isEnabled = isActive;
			}

			if(_paySpinButton.gameObject.activeSelf)
			{
				_paySpinButton.isEnabled = isActive;
				// The pay button's first child is shown or hidden with it, so the button must have
				// at least one child.
				_paySpinButton.transform.GetChild(0).gameObject.SetActive(isActive);
			}

		}

		protected virtual void RegisterNotification()
		{
			// The manager and the notification are looked up once and cached. A failed lookup
			// returns without registering, and the lookup is tried again on the next call.
			if(_notificationManager == null)
			{
				_notificationManager = PushNotificationManager.GetInstance();
				if(_notificationManager == null)
				{
					DebugConsole.Log("That's wierd, no notification manager", LogType.Error, true);
					return;
				}
			}

			if(_freeSpinNotification == null)
			{
				_freeSpinNotification = _notificationManager.transform
					.Find("FreeSpinNotification").GetComponent<PushNotification>();
				if(_freeSpinNotification == null)
				{
					DebugConsole.Log("No free_spin notification in manager", LogType.Error, true);
					return;
				}
			}

			_notificationManager.RegisterNotification(_freeSpinNotification);
			DebugConsole.Log("free spin notification has been set", LogType.Log, true);
		}

		protected virtual void SendSpinModificationEvent(int spins)
		{
			GameEventsArgs gea = new GameEventsArgs(null);
			gea.SetArg("Type", "ResourceEvent");
			gea.SetArg("flowType", "sink");
			gea.SetArg("resourceCurrency", _wheelResourceModel.Name);
			// amount is the number of spins spent, from ApplySpinModification, reported as a sink
			// of the wheel resource.
			gea.SetArg("amount", spins);
			gea.SetArg("itemType", "drumFortune");
			gea.SetArg("itemId", "drumSpin");
			GameEventManager provider = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			provider.Notify(provider.RegisterGameEvent("fortuneSpin"), gea, false);
		}

		protected virtual void SendPrizeEvent(ProductModel rewardProduct)
		{
			GameEventManager  provider = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs gea = new GameEventsArgs(null);
			gea.SetArg("Type", "ResourceEvent");
			gea.SetArg("productName", rewardProduct.Name);
			gea.SetArg("trackPriceLess", true);
			gea.SetArg("isRealCurency", false);
			gea.SetArg("itemType", "drumFortune");
			gea.SetArg("itemId", "drumPrize");
			provider.Notify(provider.RegisterGameEvent("fortuneReward"),
				gea, false);
		}
	}
}
