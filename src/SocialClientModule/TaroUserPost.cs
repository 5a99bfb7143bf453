using System.Collections.Generic;
using Assets.scripts.JewelBay.Components;

namespace SocialClientModule
{
    /// <summary>
    /// Post made when the player gathers the taro cards prize: a random "social_taro" text;
    /// networks other than Facebook also get the picture from the CDN.
    /// </summary>
    public class TaroUserPost : UserPagePost
    {
        private static readonly string URL_IMAGE = URL.CDN + "/assets/posts/taro.png";

        public TaroUserPost(string networkTag)
        {
            List<string> variations = LocalizationHelper.GetVariations("social_taro");
            text = variations[UnityEngine.Random.Range(0, variations.Count)];

            if (networkTag != "fb")
            {
                images = new List<AppImageLink> { new AppImageLink(URL_IMAGE, string.Empty) };
            }
        }
    }
}
