/*
 * Restores an in-game resource after a purchase. Start subscribes to PurchasingCompleted on every
 * non-null product controller, and OnDestroy removes those subscriptions. On a completed purchase
 * it looks for the restore boost whose skill name and add amount match one of the product's
 * modifications, runs it, then runs the extra boosts configured for that product's name, and
 * finally raises the success event with the configured delay. If no restore boost matches, the
 * handler stops before running anything, and the success event is not raised. The failure event is
 * raised only through OnRestoringFailed, which is not called from within this class.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.inGame.boosts;
using Assets.Modules.utils.singletone;
using BillingModule;
using UnityEngine;

namespace Assets.scripts.inGame.inGameResource {

	public class InGameResourceRestoringSchema : MonoBehaviour {

		[SerializeField]
		protected List<BaseProductController> _skillProduct = new List<BaseProductController>();
		public List<BaseProductController> SkillProducts { get { return _skillProduct; } }

		/// <summary>
		/// Passed to success subscribers along with this schema.
		/// </summary>
		[SerializeField]
		
		float restoringDelay;

		[SerializeField]
		protected string _inGameResourcesTypeName;

		public string InGameResourcesTypeName {
			get { return _inGameResourcesTypeName; }
		}

		[SerializeField]
		protected string _skillModelName;
		
		public string SkillModelName {
			get { return _skillModelName; }
		}

		/// <summary>
		/// Parallel to additionalRestoringBoosts: a product whose name is at index i uses the
		/// comma-separated boost names at index i, so that list must be at least as long as any
		/// matching index.
		/// </summary>
		[SerializeField]
		List<string> ProductNames = new List<string>();

		[SerializeField]
		List<string> additionalRestoringBoosts;

		[SerializeField]
		protected GameObject _resourceView;

		public GameObject ResourceView {
			get { return _resourceView; }
		}

		protected Boost _findedBoost;

		protected AbstractGEManager _geManager;

		Dictionary<BaseProductController, string> additionalBoostDictionary;
		
		public event Action<InGameResourceRestoringSchema, float> SuccessResourceRestoringEventHandler;
		public event Action<InGameResourceRestoringSchema> ResourceRestoringFailed;

		protected virtual void Start() {
			
			_geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
			AddProductControllersSubscription();
		}

		protected virtual void AddProductControllersSubscription() {
			for (int i = 0; i < SkillProducts.Count; i++) {
				if (SkillProducts[i] == null)
					continue;
				SkillProducts[i].PurchasingCompleted += onPurchaseCompleateEvent;
			}
		}

		protected virtual void RemoveProductControllersSubscription() {
			for (int i = 0; i < SkillProducts.Count; i++) {
				if (SkillProducts[i] == null)
					continue;
				SkillProducts[i].PurchasingCompleted -= onPurchaseCompleateEvent;
			}
		}

		protected virtual void OnDestroy() {
			RemoveProductControllersSubscription();
		}

		/// <summary>
		/// Scans the switcher's boosts in order and keeps the first IngameRestoreBoost whose
		/// skillModelName equals a modification's model_name_id and whose addAmount equals that
		/// modification's field_delta. For example, a name match with addAmount 3 against
		/// field_delta 5 is dropped and the search goes on; a name match on a boost that is not a
		/// restore boost skips to the next modification. If nothing matches, an error is logged and
		/// null is returned.
		/// </summary>
		protected IngameRestoreBoost GetRestoringBoost(BaseProductController controller) {

			IngameRestoreBoost restoreBoost = null;
			BoostSwitcher boostSwitcher =
				(BoostSwitcher) SceneComponentProvider.GetComponent(typeof(BoostSwitcher));

			var boosts = boostSwitcher.boosts;
			foreach (Boost boost in boosts) {
				var boostMatch = false;
				foreach (var mod in controller.Product.modifications) {
					if (mod.model_name_id == boost.skillModelName) {
						boostMatch = true;
						if (boost is IngameRestoreBoost) {
							restoreBoost = boost as IngameRestoreBoost;
						} else {
							continue;
						}

						if (restoreBoost.addAmount == mod.field_delta) {
							break;
						} else {
							boostMatch = false;
							restoreBoost = null;
						}
					}
				}

				if (boostMatch && restoreBoost != null) {
					break;
				}
			}

			if(restoreBoost == null) {
				Debug.LogError("boost not found");
			}

			return restoreBoost;
		}

		/// <summary>
		/// Only the first product name equal to the controller's product name is used. Each
		/// comma-separated name is matched without trimming, so "a, b" looks up " b"; when several
		/// boosts share a name, the last one in the switcher wins. Names with no boost are logged
		/// and skipped, and an empty list is returned when the product has no entry.
		/// </summary>
		List<Boost> GetAdditionalBoosts(BaseProductController controller) {
			int match = 0;
			string boostsLine = string.Empty;
			for (int i = 0; i < ProductNames.Count; i++) {
				if(ProductNames[i] == controller.Product.ProductName) {
					match = i;
					boostsLine = additionalRestoringBoosts[match];
					break;
				}
			}

			var result = new List<Boost>();
			if (!string.IsNullOrEmpty(boostsLine)) {
				BoostSwitcher boostSwitcher = (BoostSwitcher)SceneComponentProvider.GetComponent(typeof(BoostSwitcher));

				string[] boosts = boostsLine.Split(',');
				for (int i = 0; i < boosts.Length; i++) {

					Boost boost = null;
					foreach (var b in boostSwitcher.boosts) {
						if (b.skillModelName == boosts[i]) {
							boost = b;
						}
					}

					if (boost == null) {
						Debug.LogError("boost not found " + boosts[i]);
						continue;
					}

					result.Add(boost);
				}
			}

			return result;
		}

		void onPurchaseCompleateEvent(BaseProductController controller) {
			IngameRestoreBoost boost = GetRestoringBoost(controller);

			if (boost == null) {
				return;
			}

			// Activated and then deactivated straight away, so the restore runs once without
			// leaving the boost active; the additional boosts below are handled the same way.
			boost.activate();
			boost.deactivate();

			//restore additional
			var boosts = GetAdditionalBoosts(controller);
			if (boosts != null) {
				for (int i = 0; i < boosts.Count; i++) {
					boosts[i].activate();
					boosts[i].deactivate();
				}
			}

			// With no subscribers, the restore has still been applied; only the notification is
			// skipped.
			if (SuccessResourceRestoringEventHandler == null) {
				return;
			}
			
			SuccessResourceRestoringEventHandler(this, restoringDelay);
		}

		/// <summary>
		/// Notifies subscribers that restoring failed; nothing happens when none are attached.
		/// </summary>
		protected void OnRestoringFailed() {
			if (ResourceRestoringFailed == null) {
				return;
			}
			
			ResourceRestoringFailed(this);
		}
	}
}
