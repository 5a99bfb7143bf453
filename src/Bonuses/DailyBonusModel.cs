using System;
using Assets.Modules.utils.singletone;
using Assets.modules.utils;
using Assets.scripts.Controllers.UserProfileControllers;

namespace Bonuses
{
    /// <summary>
    /// A bonus taken once a day, renewed at refreshHour local time (the hour BonusRefresher uses),
    /// open from unlockLevel won levels on. dayRewards holds the product names of each day in turn;
    /// a day with several names gives one of them at random. After the last day it starts again.
    /// </summary>
    public class DailyBonusModel : BonusModel
    {
        public readonly int refreshHour;
        public readonly int unlockLevel;
        public readonly string[][] dayRewards;

        public DailyBonusModel(int refreshHour, int unlockLevel, string[][] dayRewards)
        {
            this.refreshHour = refreshHour;
            this.unlockLevel = unlockLevel;
            this.dayRewards = dayRewards;
        }

        public override string Name { get { return "daily_bonus"; } }

        public override string PopupName { get { return "DailyBonus/pc_DailyBonusPopup"; } }

        protected override BonusUserData CreateBonusUserData()
        {
            return new DailyBonusUserData(this);
        }
    }

    /// <summary>
    /// The day of the next reward and the time of the last one, kept in the user's prefs.
    /// </summary>
    public class DailyBonusUserData : BonusUserData
    {
        private const string DAY_KEY = "dailyBonusDay";
        private const string LAST_RECEIVED_KEY = "dailyBonusLastReceived";

        public DailyBonusUserData(DailyBonusModel bonusModel) : base(bonusModel)
        {
        }

        private DailyBonusModel DailyBonus { get { return (DailyBonusModel)bonusModel; } }

        public int Day { get { return GetIntPrefValue(DAY_KEY, 0); } }

        /// <summary>
        /// refreshHour on the day of the last reward, or on the next day when it was taken at or
        /// after that hour; never taken means already due.
        /// </summary>
        public DateTime NextRefreshDateTime
        {
            get
            {
                int lastReceived = GetIntPrefValue(LAST_RECEIVED_KEY, 0);
                if (lastReceived == 0)
                {
                    return DateTime.MinValue;
                }
                DateTime last = TimeUtils.UnixTimeStamp2DateTime(lastReceived).ToLocalTime();
                if (last.Hour >= DailyBonus.refreshHour)
                {
                    last = last.AddDays(1);
                }
                return new DateTime(last.Year, last.Month, last.Day, DailyBonus.refreshHour, 0, 0, DateTimeKind.Local);
            }
        }

        public override bool IsUnlocked
        {
            get { return Singleton<UserProfileController>.Instance.UserProfile.MaximalWonLevel >= DailyBonus.unlockLevel; }
        }

        public override bool IsAvailable
        {
            get { return IsUnlocked && DateTime.Now >= NextRefreshDateTime; }
        }

        /// <summary>
        /// Gives the day's product (a random one of the day's names) and moves on to the next day.
        /// </summary>
        protected override void OnBonusReceivedInternal()
        {
            string[] options = DailyBonus.dayRewards[Day % DailyBonus.dayRewards.Length];
            string productName = options[UnityEngine.Random.Range(0, options.Length)];

            ProductModel product = ModelManager.getModelByName(typeof(ProductModel), productName) as ProductModel;
            if (product == null)
            {
                DebugConsole.Log("DailyBonus: no product " + productName);
            }
            else
            {
                UserDataManager.applayUDModifications(product.ApplicableModifications, true, false, false);
            }

            SaveIntPrefValue(DAY_KEY, (Day + 1) % DailyBonus.dayRewards.Length);
            SaveIntPrefValue(LAST_RECEIVED_KEY, TimeUtils.GetUnixTimeStamp());
        }
    }
}
