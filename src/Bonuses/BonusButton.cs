/*
 * Shows or hides a menu button for one bonus, found by bonusName, and toggles its notification
 * objects to match the bonus's availability. On Start it subscribes to the app pause event and the
 * bonus's BonusReceived event. It then refreshes on resume or when a bonus is received, and
 * OnDestroy removes both handlers. Both managers are fetched from ComponentProvider on every
 * access, so the setup, refresh and teardown methods check them for null.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Bonuses
{
    public class BonusButton : MonoBehaviour
    {
        /// <summary>
        /// Key passed to BonusManager.GetBonusModel; it must match a registered model's Name.
        /// </summary>
        public string bonusName;
        /// <summary>
        /// Each one is active exactly when the button is shown and the bonus is available.
        /// </summary>
        public GameObject[] notificationObjects;

        private BonusManager BonusManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof (BonusManager)) as BonusManager; }
        }

        private AppStateListener AppStateListener
        {
            get { return ComponentProvider.GetProviderComponent(typeof (AppStateListener)) as AppStateListener; }
        }

        public void OnClick()
        {
            BonusManager.OpenBonusPopup(bonusName);
        }

        /// <summary>
        /// If either manager is missing, nothing is subscribed and the button keeps its scene
        /// state.
        /// </summary>
        public void InitBonusButton()
        {
            var bonusManager = BonusManager;
            var appStateListener = AppStateListener;
            if (bonusManager == null || appStateListener == null)
            {
                return;
            }

            var bonusModel = bonusManager.GetBonusModel(bonusName);
            var userData = bonusModel.userData;
            appStateListener.onApplicationPauseEvent += OnApplicationPaused;
            userData.BonusReceived += OnBonusReceived;
            UpdateButtonState();
        }

        private void UpdateButtonState()
        {
            var bonusManager = BonusManager;
            if (bonusManager == null)
            {
                return;
            }

            var bonusModel = bonusManager.GetBonusModel(bonusName);
            var userData = bonusModel.userData;
            if (!userData.IsUnlocked)
            {
                // The object is shown again by a later update once the bonus is unlocked.
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            var isAvailable = userData.IsAvailable;
            for (var i = 0; i < notificationObjects.Length; ++i)
            {
                notificationObjects[i].SetActive(isAvailable);
            }
        }

        private void Start()
        {
            InitBonusButton();
        }

        private void OnApplicationPaused(bool pause)
        {
            // Going to background is ignored; the state is refreshed only on resume.
            if (pause)
            {
                return;
            }

            UpdateButtonState();
        }

        private void OnBonusReceived(BonusUserData bonusUserData)
        {
            UpdateButtonState();
        }

        /// <summary>
        /// Looks the model up again by name so the handler is removed from the same userData it was
        /// added to.
        /// </summary>
        private void OnDestroy()
        {
            var appStateListener = AppStateListener;
            if (appStateListener != null)
            {
                appStateListener.onApplicationPauseEvent -= OnApplicationPaused;
            }

            var bonusManager = BonusManager;
            if (bonusManager != null)
            {
                var bonusModel = bonusManager.GetBonusModel(bonusName);
                bonusModel.userData.BonusReceived -= OnBonusReceived;
            }
        }
    }
}
