/*
 * Builds a level-win social post. It picks a random localized text variant and formats it with
 * score as {0} and level as {1}. For "fb" it builds an Open Graph object URL from escaped image,
 * text and level query parameters, stores it under "level", and replaces the text with "complete".
 * Any other network tag gets one image link: the CDN image for "ok", otherwise the fixed photo id.
 */
using System.Collections.Generic;
using System.Text;
using Assets.scripts.JewelBay.Components;
using UnityEngine;

namespace SocialClientModule
{
   public class LevelWinUserPost : UserPagePost
   {
      private static readonly string URL_OK = URL.CDN + "/assets/posts/levelWin.png";
      private static readonly string URL_VK = "photo-116681179_405596220";

      private static readonly string URL_FB_OG = URL.FB_BASE + "/og/level?";
      private static readonly string URL_FB_IMAGE = URL.FB_BASE + "/assets/posts/fb/levelWin.png";

      public LevelWinUserPost(int score, int level, string networkTag)
      {
         List<string> variations = LocalizationHelper.GetVariations("social_level_win");
         // The integer Random.Range excludes its upper bound, so every index from 0 to Count-1 can
         // be chosen.
         text = variations[Random.Range(0, variations.Count)];

         text = string.Format(text, score, level);

         if (networkTag == "fb")
         {
            parameters = new Dictionary<string, string>();

            StringBuilder sb = new StringBuilder(URL_FB_OG);
            sb.Append("image=" + WWW.EscapeURL(URL_FB_IMAGE));
            sb.Append("&text=" + WWW.EscapeURL(text));
            sb.Append("&level=" + WWW.EscapeURL(System.Convert.ToString(level)));

            sb.Append("&type=default");

            DebugConsole.Log("Object URL: " + sb);

            parameters.Add("level", sb.ToString());

            text = "complete";
         }
         else
         {
            images = new List<AppImageLink>();
            images.Add(new AppImageLink(networkTag == "ok" ? URL_OK : URL_VK, string.Empty));
         }
      }
   }
}
