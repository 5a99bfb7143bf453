/*
 * Abstract per-user state of one bonus. Subclasses decide availability, unlock state and what
 * receiving the bonus does, and this base raises BonusReceived after that. It reaches game-engine
 * managers through ComponentProvider and stores preferences through UserDataBinder.Instance. When
 * those are absent, it falls back to defaults or does nothing.
 */
using System;
using Assets.Modules.utils.singletone;

namespace Bonuses
{
    public abstract class BonusUserData
    {
        public event Action<BonusUserData> BonusReceived;

        public readonly BonusModel bonusModel;

        public abstract bool IsAvailable { get; }
        public abstract bool IsUnlocked { get; }

        public BonusUserData(BonusModel bonusModel)
        {
            this.bonusModel = bonusModel;
        }

        protected AbstractGEManager GEManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager; }
        }

        protected AbstractGEModelManager ModelManager
        {
            get
            {
                var gEManager = GEManager;
                return gEManager != null ? gEManager.getModelManager() : null;
            }
        }

        protected AbstractGEUserDataManager UserDataManager
        {
            get
            {
                var gEManager = GEManager;
                return gEManager != null ? gEManager.getUserDataManager() : null;
            }
        }

        /// <summary>
        /// Subclass handling runs first, so listeners such as BonusButton read the updated state.
        /// </summary>
        public void OnBonusReceived()
        {
            OnBonusReceivedInternal();
            if (BonusReceived != null)
            {
                BonusReceived(this);
            }
        }

        protected abstract void OnBonusReceivedInternal();

        protected string GetPrefValue(string key, string defaultValue)
        {
            var userDataBinder = UserDataBinder.Instance;
            // Without a UserDataBinder instance the default is returned unchanged.
            return userDataBinder != null ? userDataBinder.GetString(key, defaultValue) : defaultValue;
        }

        protected int GetIntPrefValue(string key, int defaultValue)
        {
            var userDataBinder = UserDataBinder.Instance;
            return userDataBinder != null ? UserDataBinder.Instance.GetInt(key, defaultValue) : defaultValue;
        }

        protected void SavePrefValue(string key, string value)
        {
            var userDataBinder = UserDataBinder.Instance;
            if (userDataBinder == null)
            {
                // With no binder the write is dropped without notice.
                return;
            }

            userDataBinder.SavePrefsModifications(key, value);
        }

        protected void SaveIntPrefValue(string key, int value)
        {
            // Ints go through the string path in their decimal form.
            SavePrefValue(key, value.ToString());
        }
    }
}
