/*
 * Reacts to failed boost uses reported by a BoostSwitcher by trying to buy the boost. A purchase
 * is only attempted when the boost is unlocked for the user, its resource is finite and it has run
 * out. Awake subscribes and fetches the AbstractGEManager; OnDestroy unsubscribes.
 * TryPurchaseBoost and the success and failure callbacks are virtual. On success the boost is
 * activated through the same switcher.
 */
using System.Collections.Generic;

using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

using UnityEngine;

namespace Assets.scripts.inGame.boosts {
	public class BoostShop : MonoBehaviour {

		#region inspector members

		[SerializeField]
		protected List<Boost> boosts;
		[SerializeField]
		protected BoostSwitcher boostController;

		#endregion

		#region private members

		AbstractGEManager gem;

		#endregion


		#region unity messages

		protected virtual void Awake() {
			if (boostController != null) {
				boostController.failureBoostUsingEventHandler += onFailureBoostUsinEvent;
			}
            gem = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));;
		}

		protected virtual void OnDestroy() {
			if (boostController != null) {
				boostController.failureBoostUsingEventHandler -= onFailureBoostUsinEvent;
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Returns early when there is no user data manager. Otherwise the cast expects a
		/// QUAVATRAUserDataManger.
		/// </summary>
		void onFailureBoostUsinEvent(Boost boost) {
            if (gem.getUserDataManager() == null) {
                return;
            }
			QUAVATRAUserDataManger manager = (QUAVATRAUserDataManger) gem.getUserDataManager();
            // All three conditions must hold: the skill is unlocked at the user's level, its
            // resource is not infinite, and its value is zero or below.
            if (manager.IsSkillAvailable(boost.skill) &&
                 !boost.skill.ResourceUserData.IsInfinited &&
                 boost.skill.ResourceUserData.Value <= 0) {
                TryPurchaseBoost(boost);
            }
        }

        protected virtual void TryPurchaseBoost(Boost boost) {
        }

		protected virtual void OnSuccessBoostPurchasing(Boost boost) {
			boostController.activateBoost(boost);
		}
		
		protected virtual void OnFailedBoostPurchasing(Boost boost) {
		}

		#endregion

	}
}
