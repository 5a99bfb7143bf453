/*
 * Shows how many free wheel-of-fortune spins the player has on the lobby's bottom panel. Start
 * first waits in Setup until the model manager exists and has loaded. Only then does it read the
 * free-spin resource, subscribe to its change event and draw the counter. Every change event
 * re-reads the value and redraws, and OnDestroy removes the subscription.
 */
using System.Collections;
using UnityEngine;
using Assets.Modules.utils.singletone;

namespace Assets.Scripts.JewelBay.lobby.Map
{
    public class LobbyBottomPanelController : MonoBehaviour
    {
        public UILabel WheelOfFortuneLabel;

        public GameObject WheelConuter;
        private GEM.CommonGEModelManager _modelManager;
        private int _wheelFreeSpins;

        private ResourceUserData _wheelOfFortuneFreeSpinsResource;

        /// <summary>
        /// The yield makes GetResourcesInfo run only after Setup has finished, because that method
        /// uses _modelManager straight away.
        /// </summary>
        IEnumerator Start()
        {
            yield return Setup();
            GetResourcesInfo();
        }

	    /// <summary>
	    /// The null check covers an object destroyed before loading finished, when no subscription
	    /// was ever made.
	    /// </summary>
	    private void OnDestroy()
	    {
			if(this._wheelOfFortuneFreeSpinsResource != null)
				this._wheelOfFortuneFreeSpinsResource.ValueChangedEvent -= this.FreeSpinAmountChangedHandler;
		}

		IEnumerator Setup()
        {
            var abstractGem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            _modelManager = abstractGem.getModelManager() as GEM.CommonGEModelManager;
            // Polls once per frame with no timeout until the manager is both present and loaded,
            // fetching it again on each pass.
            while (_modelManager == null || !_modelManager.IsLoaded)
            {
                yield return null;
                _modelManager = abstractGem.getModelManager() as GEM.CommonGEModelManager;
            }
        }

        void GetResourcesInfo()
        {
			_wheelOfFortuneFreeSpinsResource = _modelManager.FreeSpinOfFortuneWheelResource.ResourceUserData;
			_wheelFreeSpins = _wheelOfFortuneFreeSpinsResource.Value;
            _wheelOfFortuneFreeSpinsResource.ValueChangedEvent += FreeSpinAmountChangedHandler;

			SetFreeSpinLabel();
		}

        void SetFreeSpinLabel()
        {
            if (WheelConuter == null || WheelOfFortuneLabel == null)
                return;

            // A zero count hides the whole counter object, and any other value shows it with the
            // number.
            if (_wheelFreeSpins == 0)
            {
                WheelConuter.SetActive(false);
            }
            else
            {
                WheelConuter.SetActive(true);
                WheelOfFortuneLabel.text = string.Format("" + this._wheelFreeSpins);
            }
		}

        /// <summary>
        /// The old value passed in is ignored; the handler reads the resource's current value
        /// instead.
        /// </summary>
        void FreeSpinAmountChangedHandler(int oldValue)
        {
			_wheelFreeSpins = _wheelOfFortuneFreeSpinsResource.Value;
            SetFreeSpinLabel();
		}
	}
}
