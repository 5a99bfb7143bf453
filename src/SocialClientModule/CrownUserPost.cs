/*
 * Builds a user post for a crown type: a random localized text variant with the level inserted,
 * plus one image chosen by the same crown key.
 */
using System.Collections.Generic;
using Assets.scripts.JewelBay.Components;

namespace SocialClientModule
{
    /*
     *  Специализированный класс поста к нам в группу. Подставляет необходимые изменения
     */
    public class CrownUserPost : UserPagePost
    {
        /// <summary>
        /// Both tables accept only bronze, silver and gold; any other crownType throws
        /// KeyNotFoundException in the constructor.
        /// </summary>
        private readonly Dictionary<string, string> VK_URLS = new Dictionary<string, string>
        {
            { "bronze", "photo-120164564_409618667" },
            { "silver", "photo-120164564_409619227" },
            { "gold", "photo-120164564_409618714" },
        };
        private readonly Dictionary<string, string> LOCALES = new Dictionary<string, string>
        {
            { "bronze", "social_crown_bronze" },
            { "silver", "social_crown_silver" },
            { "gold", "social_crown_gold" },
        };

        public CrownUserPost(int score, int level, string crownType)
        {
            List<string> variations = LocalizationHelper.GetVariations(LOCALES[crownType]);
            // Integer Random.Range excludes the upper bound, so every variant can be picked; {0}
            // in the chosen text becomes the level.
            text = variations[UnityEngine.Random.Range(0, variations.Count)];
            text = string.Format(text, level);
            images = new List<AppImageLink>();
            images.Add(new AppImageLink(VK_URLS[crownType], string.Empty));
        }
    }
}
