using System.Collections.Generic;
using Assets.scripts.JewelBay.Components;

namespace SocialClientModule
{
    /// <summary>
    /// Notification text for a friend whose score on a level the player has beaten: a random
    /// "social_overtake" text with {0} for the level.
    /// </summary>
    public class OvertakeScoreNotification
    {
        public readonly string text;

        public OvertakeScoreNotification(int level)
        {
            List<string> variations = LocalizationHelper.GetVariations("social_overtake");
            text = string.Format(variations[UnityEngine.Random.Range(0, variations.Count)], level);
        }
    }
}
