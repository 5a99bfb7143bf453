/*
 * Builds a social post for a bonus-level win, made of random localized text and an optional
 * network-specific image.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.JewelBay.Components;
using UnityEngine;

public class BonusLevelWinUserPost : SocialClientModule.UserPagePost
{
    private static readonly string URL_OK = SocialClientModule.URL.CDN + "/assets/posts/levelWin.png";

    private static readonly string URL_VK = "photo-116681179_405596229";

    public BonusLevelWinUserPost(string networkTag)
    {
        // post text
        var variations = LocalizationHelper.GetVariations("social_bonus_level_win");
        // Random.Range with int bounds excludes the upper bound, so every index is valid. The
        // variations list must not be empty.
        this.text = variations[UnityEngine.Random.Range(0, variations.Count)];

        // Posts tagged "fb" carry no image. "ok" uses URL_OK, and every other tag uses URL_VK.
        if (networkTag != "fb")
        {
            this.images =
                new List<SocialClientModule.AppImageLink>
                {
                    new SocialClientModule.AppImageLink(networkTag == "ok" ? BonusLevelWinUserPost.URL_OK : BonusLevelWinUserPost.URL_VK,
                    string.Empty)
                };
        }
    }
}
