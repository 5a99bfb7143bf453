/*
 * Wraps a single UserProfileModel behind properties so the rest of the game reads and writes
 * profile data, karma and focus-group settings without touching the model directly. Concrete
 * subclasses implement LoadUserProfile and SaveUserProfile, assign UserProfileModel once data is
 * ready, and call TryCallUserProfileLoaded to notify subscribers. Until the model is assigned,
 * most setters are queued through SetAfterLoadingCompleted and applied once it appears. Getters
 * either fall back to defaults or read the model directly. Each instance registers itself with
 * ComponentProvider under the AbstractUserProfileProvider type as soon as it is constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.Models.UserProfile;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using FocusGroups;
using UnityEngine;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public abstract class AbstractUserProfileProvider
    {
        public abstract void LoadUserProfile();
        public abstract void SaveUserProfile();
        /// <summary>
        /// Karma bounds used by every karma getter and setter: a stored 15 reads back as 10, and
        /// setting -12 saves -10.
        /// </summary>
        public const float MIN_KARMA = -10;
        public const float MAX_KARMA = 10;
        /// <summary>
        /// Applied last in currentKarma; this class does not clamp its result again.
        /// </summary>
        protected BonusResourcesKarmaPenalty bonusResourcesKarmaPenalty = new BonusResourcesKarmaPenalty();
        public event Action LevelDataAdded;
        public event Action<AbstractUserProfileProvider> UserProfileDataLoaded;


        /// <summary>
        /// Null until a subclass loads or creates a profile; ModelLoaded and every deferred setter
        /// depend on this field.
        /// </summary>
        private UserProfileModel _userProfileModel;

        /// <summary>
        /// Subclasses call this once loading finishes; the null check makes it harmless when nobody
        /// has subscribed.
        /// </summary>
        protected void TryCallUserProfileLoaded(AbstractUserProfileProvider arg)
        {
            if (UserProfileDataLoaded != null)
            {
                UserProfileDataLoaded(arg);
            }
        }

        protected UserProfileModel UserProfileModel
        {
            get { return _userProfileModel; }
            set { _userProfileModel = value; }
        }

        public bool ModelLoaded { get { return _userProfileModel != null; } }

        /// <summary>
        /// Setters in this style capture the value now but write it only once the model exists.
        /// Getters without a null check throw NullReferenceException if read before loading.
        /// </summary>
        public int AmountMoneySpend { get { return UserProfileModel.AmountMoneySpend; } set { SetAfterLoadingCompleted(() => UserProfileModel.AmountMoneySpend = value); } }
        public float AmountMoneySpentUsd { get { return UserProfileModel.AmountMoneySpentUsd; } set { SetAfterLoadingCompleted(() => UserProfileModel.AmountMoneySpentUsd = value); } }
        public int AmountProductsBuy { get { return UserProfileModel.AmountProductsBuy; } set { SetAfterLoadingCompleted(() => UserProfileModel.AmountProductsBuy = value); } }
        /// <summary>
        /// Both operands are int, so the division truncates before conversion: 10 spent over 4
        /// products gives 2. Zero products gives 0 instead of a division error.
        /// </summary>
        public float AverageOrderValue { get { return UserProfileModel.AmountProductsBuy == 0 ? 0 : UserProfileModel.AmountMoneySpend / UserProfileModel.AmountProductsBuy; } }
        public bool IsOrganic { get { return UserProfileModel.IsOrganic; } set { SetAfterLoadingCompleted(() => UserProfileModel.IsOrganic = value); } }
        public DateTime AppInstallDate { get { return UserProfileModel.AppInstallDate; } set { SetAfterLoadingCompleted(() => UserProfileModel.AppInstallDate = value); } }
        public Dictionary<string, string> SocialNetworkIds { get { return _userProfileModel.SocialNetworkIds; } }
        public List<UserLevelModel> LevelModels { get { return UserProfileModel.LevelModels; } }
        /// <summary>
        /// Raises LevelDataAdded for callers in the same assembly that have added level data.
        /// </summary>
        internal void OnLevelDataAdded()
        {
            if (LevelDataAdded != null)
            {
                LevelDataAdded();
            }
        }
        public List<UserSessionModel> SessionModels { get { return UserProfileModel.SessionModels; } }
        public List<AdvertismentModel> AdvertismentModels { get { return UserProfileModel.AdvertismentModels; } }
        public List<PurchaseModel> PurchaseModels { get { return UserProfileModel.PurchaseModels; } }
        public int LastEnter { get { return UserProfileModel.LastEnter; } set { SetAfterLoadingCompleted(() => UserProfileModel.LastEnter = value); } }

        /// <summary>
        /// Clamped on both write and read, so a stored value outside the range still comes back
        /// within MIN_KARMA..MAX_KARMA; reads return 0 before loading.
        /// </summary>
        public float baseKarma { get { return UserProfileModel == null ? 0 : Mathf.Clamp(UserProfileModel.baseKarma, MIN_KARMA, MAX_KARMA); } set { SetAfterLoadingCompleted(() => UserProfileModel.baseKarma = Mathf.Clamp(value, MIN_KARMA, MAX_KARMA)); } }
        public float overrideKarma { get { return UserProfileModel == null ? 0 : Mathf.Clamp(UserProfileModel.overrideKarma, MIN_KARMA, MAX_KARMA); } set { SetAfterLoadingCompleted(() => UserProfileModel.overrideKarma = Mathf.Clamp(value, MIN_KARMA, MAX_KARMA)); } }
        public int carmaOverrideAttemptsLeft { get { return UserProfileModel == null ? 0 : UserProfileModel.carmaOverrideAttemptsLeft; } set { SetAfterLoadingCompleted(() => UserProfileModel.carmaOverrideAttemptsLeft = value); } }
        
        /// <summary>
        /// Players below level 4 get a flat 5, regardless of stored karma or penalty. This also
        /// covers an unloaded profile, where MaximalWonLevel reads 0. Otherwise overrideKarma
        /// replaces baseKarma while override attempts remain above zero, and the chosen value then
        /// goes through the penalty object. Example: level 10, baseKarma 3, overrideKarma -2, one
        /// attempt left gives the penalised value of -2.
        /// </summary>
        public float currentKarma {
             get {
                                    if(MaximalWonLevel < 4)
                         {
                                            return 5; 
                                    }
                    var result = baseKarma;
                if(carmaOverrideAttemptsLeft > 0)
                {
                    result = overrideKarma;
                }
                result = bonusResourcesKarmaPenalty.AppyPenalty(result);
                return result;
            }
        }

        public int MaximalWonLevel { get { return UserProfileModel == null ? 0 : UserProfileModel.maximalWonLevel; } set { SetAfterLoadingCompleted(() => UserProfileModel.maximalWonLevel = value); } }

        /// <summary>
        /// Falls back to the build's default id, as a string, when no profile is loaded or no id is
        /// stored.
        /// </summary>
        public string FocusGroupId
        {
            get
            {
                if(UserProfileModel == null || string.IsNullOrEmpty(UserProfileModel.focusGroupId))
                {
                    return CustomBuildSettings.Instance.defaultFocusGroupId.ToString();
                }
                return UserProfileModel.focusGroupId;
            }
            set { SetAfterLoadingCompleted(() => UserProfileModel.focusGroupId = value); }
        }

        /// <summary>
        /// Returns a fresh default object when no id is stored. With an id but no cached info, it
        /// builds a new FocusGroupInfo from the id on every call without storing it; id "3" gives
        /// all four group ids 3. int.Parse throws FormatException if the id is not numeric.
        /// </summary>
        public FocusGroupInfo FocusGroup {
            get
            {
                if(UserProfileModel == null || string.IsNullOrEmpty(UserProfileModel.focusGroupId))
                {
                    return CustomBuildSettings.Instance.DefaultFocusGroup;
                }

                if(UserProfileModel.currentFocusGroupInfo == null)
                {
                    return new FocusGroupInfo(int.Parse(UserProfileModel.focusGroupId));
                }
                return UserProfileModel.currentFocusGroupInfo;                
            }
            set { SetAfterLoadingCompleted(() => UserProfileModel.currentFocusGroupInfo = value); }
        }


         public bool QuestFocusGroupChangeAllowed
        {
            get
            {
                return UserProfileModel.questFocusGroupChangeAllowed;
            }
            set { SetAfterLoadingCompleted(() => UserProfileModel.questFocusGroupChangeAllowed = value); }
        }

        /// <summary>
        /// Registration happens in the constructor, so creating a provider is enough to make it
        /// reachable through ComponentProvider.
        /// </summary>
        protected AbstractUserProfileProvider()
        {
            Awake();
        }

        void Awake()
        {
            ComponentProvider.RegisterComponent(typeof (AbstractUserProfileProvider), this);
        }

        /// <summary>
        /// Runs the setter immediately when the model exists; otherwise starts a coroutine on
        /// CoroutineRunner.ImmortalInstance that applies it later. The lambda captures the value,
        /// so a deferred set writes the value passed at call time.
        /// </summary>
        protected void SetAfterLoadingCompleted(Action someSetter)
        {
            if(ModelLoaded)
            {
                someSetter();
            } else
            {
                CoroutineRunner.ImmortalInstance.StartCoroutine(WaitTillLoadingCompleted(someSetter));
            }
        }

        /// <summary>
        /// Polls once per frame through yield return null until a model is assigned, then applies
        /// the setter; if no model is ever assigned, it keeps waiting.
        /// </summary>
        protected IEnumerator WaitTillLoadingCompleted(Action someSetter)
        {
            while(!ModelLoaded)
            {
                yield return null;
            }
            someSetter();
        }

        public string higherUserAppVersion {
            get
            {
                return UserProfileModel.higherUserAppVersion;
            }
            set { SetAfterLoadingCompleted(() => UserProfileModel.higherUserAppVersion = value); }
        }

        /// <summary>
        /// Gives subclasses a fresh model with the install date stamped as the current UTC time;
        /// other fields keep UserProfileModel's own defaults.
        /// </summary>
        protected UserProfileModel CreateUserProfileModel()
        {
            return new UserProfileModel() { AppInstallDate = DateTime.UtcNow };
        }

    }
}
