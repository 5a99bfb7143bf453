using System.Collections.Generic;

namespace Assets.scripts.JewelBay.Components
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// The localized texts of key and of its numbered variants key_0, key_1, ... (in that
        /// order, up to the first missing number), so a caller can pick one of several wordings.
        /// </summary>
        public static List<string> GetVariations(string key)
        {
            List<string> variations = new List<string>();
            if (Localization.Exists(key))
            {
                variations.Add(Localization.Get(key));
            }
            for (int i = 0; ; i++)
            {
                string variantKey = key + "_" + i;
                if (!Localization.Exists(variantKey))
                {
                    if (i == 0)
                    {
                        continue;
                    }
                    break;
                }
                variations.Add(Localization.Get(variantKey));
            }
            return variations;
        }
    }
}
