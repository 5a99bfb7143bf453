/*
 * Lowers a karma value according to how many bonus resources the player holds. AppyPenalty asks
 * CalculateBasePenalty to sum a PenaltyResult over every ResourceModel from the GE model manager,
 * and SwitchPenaltyFunction picks each resource's rule by name. The summed penalty is capped at
 * MAX_PENALTY and subtracted, and the summed count picks a ceiling through GetMaxKarma. A missing
 * model manager is signalled by a NaN penalty and leaves the karma unchanged.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class BonusResourcesKarmaPenalty
    {
        /// <summary>
        /// Pairs a penalty amount with the bonus count it came from. NaN in penalty marks a result
        /// that could not be computed, and IsBad checks for it.
        /// </summary>
        private struct PenaltyResult
        {
            public float penalty;
            public int count;

            public PenaltyResult(float penalty, int count)
            {
                this.penalty = penalty;
                this.count = count;
            }

            public static PenaltyResult NoPenalty
            {
                get { return new PenaltyResult(0, 0); }
            }

            public static PenaltyResult BadPenalty
            {
                get { return new PenaltyResult(float.NaN, 0); }
            }

            public bool IsBad
            {
                get { return float.IsNaN(penalty); }
            }

            public static PenaltyResult operator +(PenaltyResult x, PenaltyResult y)
            {
                return new PenaltyResult(x.penalty + y.penalty, x.count + y.count);
            }

            public static PenaltyResult operator -(PenaltyResult x, PenaltyResult y)
            {
                return new PenaltyResult(x.penalty - y.penalty, x.count - y.count);
            }
        }

        public const float MAX_PENALTY = 5f;
        public const int MIN_GOLD = 900;
        public const int MIN_BONUS_GOLD = 450;
        public const int BONUS_GOLD_DIVISOR = 900;

        /// <summary>
        /// Both properties look the manager up on each call. ModelManager yields null when no GE
        /// manager is registered.
        /// </summary>
        private AbstractGEManager GEManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager; }
        }

        private AbstractGEModelManager ModelManager
        {
            get
            {
                var geManager = GEManager;
                return geManager != null ? geManager.getModelManager() : null;
            }
        }

        public float AppyPenalty(float karma)
        {
            var result = CalculateBasePenalty();
            if (result.IsBad)
                return karma;
            if (result.penalty > MAX_PENALTY)
                result.penalty = MAX_PENALTY;
            // Example: karma 6 with a summed penalty of 3 and count 4 gives 3, which the ceiling
            // of 2 for four bonuses lowers to 2. A penalty of 8 is first cut to 5. The ceiling
            // only ever lowers the value.
            var newKarma = karma - result.penalty;
            var maxKarma = GetMaxKarma(result.count);
            if (newKarma > maxKarma)
                newKarma = maxKarma;
            return newKarma;
        }

        private PenaltyResult CalculateBasePenalty()
        {
            var modelManager = ModelManager;
            if (modelManager == null)
                return PenaltyResult.BadPenalty;
            var result = PenaltyResult.NoPenalty;
            var resourceModels = modelManager.getModels(typeof(ResourceModel));
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0, c = resourceModels.Count; i < c; i++)
                result += SwitchPenaltyFunction(resourceModels[i] as ResourceModel);
            return result;
        }

        private PenaltyResult SwitchPenaltyFunction(ResourceModel resourceModel)
        {
            switch (resourceModel.Name)
            {
                case "gold":
                    {
                        return GoldPenaltyFunction(resourceModel);
                    }
                case "collectableLife":
                    {
                        return CollectableLifePenaltyFunction(resourceModel);
                    }
                default:
                    {
                        return DefaultPenaltyFunction(resourceModel);
                    }
            }
        }

        private PenaltyResult DefaultPenaltyFunction(ResourceModel resourceModel)
        {
            var result = PenaltyResult.NoPenalty;
            var bonuses = resourceModel.BonusResourcesModels;
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0, c = bonuses.Count; i < c; i++)
            {
                // Each unit of a bonus resource adds one to both penalty and count, so bonuses
                // holding 2 and 1 give penalty 3 and count 3.
                var value = bonuses[i].ResourceUserData.Value;
                result += new PenaltyResult(value, value);
            }
            return result;
        }

        private PenaltyResult GoldPenaltyFunction(ResourceModel resourceModel)
        {
            var result = PenaltyResult.NoPenalty;
            // Gold below MIN_GOLD adds nothing, however much bonus gold exists.
            if (resourceModel.ResourceUserData.Value < MIN_GOLD)
                return result;
            var bonusCount = 0;
            var bonuses = resourceModel.BonusResourcesModels;
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0, c = bonuses.Count; i < c; i++)
                bonusCount += bonuses[i].ResourceUserData.Value;
            if (bonusCount < MIN_BONUS_GOLD)
                return result;
            // Bonus gold from 450 to 900 counts as one. Above 900, integer division is used, so
            // 1799 gives 1 and 2000 gives 2.
            if (bonusCount > BONUS_GOLD_DIVISOR)
            {
                var penaltyValue = bonusCount / BONUS_GOLD_DIVISOR;
                result = new PenaltyResult(penaltyValue, penaltyValue);
            }
            else
            {
                result = new PenaltyResult(1, 1);
            }
            return result;
        }

        private PenaltyResult CollectableLifePenaltyFunction(ResourceModel resourceModel)
        {
            // Any positive amount counts as a single bonus, whatever its size.
            return resourceModel.ResourceUserData.Value > 0 ? new PenaltyResult(1, 1) : PenaltyResult.NoPenalty;
        }

        /// <summary>
        /// Ceiling by bonus count: 0 to 2 gives 10, 3 or 4 gives 2, exactly 5 gives 0, and 6 or
        /// more gives -2. The count reaching here is not capped, unlike the penalty.
        /// </summary>
        private float GetMaxKarma(int bonusesCount)
        {
            if (bonusesCount < 3)
                return 10f;
            if (bonusesCount < 5)
                return 2f;
            if (bonusesCount == 5)
                return 0f;
            return -2f;
        }
    }
}
