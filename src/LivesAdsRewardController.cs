/*
 * Limits the lives ad offer to players who have spent no money, are at level 20 or above and have
 * fewer lives than the incremental maximum, and only then lets the base class decide. A missing
 * profile controller or profile means no ad.
 */
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class LivesAdsRewardController : AdsRewardController
{
    protected override bool NeedToShowAds()
    {
        var upc = ComponentProvider.GetProviderComponent(typeof(UserProfileController)) as UserProfileController;
        if (upc == null || upc.UserProfile == null)
            return false;
        var profile = upc.UserProfile;
        var amountMoneySpend = profile.AmountMoneySpend; 

        var gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
        var level = gem.getUserDataManager().GetUserLevel();
        var mm = gem.getModelManager() as GEM.CommonGEModelManager;
        var lifeResource = mm.LifeResource;
        var lifeResourceData = lifeResource.ResourceUserData;
        var lifeResourceValue = lifeResourceData.Value;
        var lifeResourceMaxValue = lifeResourceData.IncrementalMaxValue;

        // Any one of these conditions blocks the ad before the base check runs; for example, a
        // level 25 player who has never paid and is one life short passes on to the base.
        if (amountMoneySpend > 0 || level < 20 || lifeResourceValue >= lifeResourceMaxValue)
        {
            return false;
        }

        return base.NeedToShowAds();
    }
}
