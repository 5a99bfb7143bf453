using System.Collections.Generic;
using Assets.scripts.JewelBay.Components;

namespace SocialClientModule
{
    /// <summary>
    /// Post of the player who holds first place on a level: a random "social_level_king" text with
    /// {0} for the level; networks other than Facebook also get the picture from the CDN.
    /// </summary>
    public class LevelKingUserPost : UserPagePost
    {
        private static readonly string URL_IMAGE = URL.CDN + "/assets/posts/levelKing.png";

        public LevelKingUserPost(int level, string networkTag)
        {
            List<string> variations = LocalizationHelper.GetVariations("social_level_king");
            text = string.Format(variations[UnityEngine.Random.Range(0, variations.Count)], level);

            if (networkTag != "fb")
            {
                images = new List<AppImageLink> { new AppImageLink(URL_IMAGE, string.Empty) };
            }
        }
    }
}
