/*
 * Static helpers for the dialogue system's language. The only state is the Language property.
 * IsDefaultLanguage reports whether it is unset, and GetLanguage is a pure lookup from Unity's
 * SystemLanguage to a language code that touches no state.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Dialogue system utility functions for localization support.
    /// </summary>
    public static class DialogueLocalization
    {
        /// <summary>
        /// The current language code (e.g., "en", "es", "de", etc.).
        /// If null or empty, default language is used.
        /// </summary>
        public static string Language { get; set; }

        /// <summary>
        /// Returns <c>true</c> if the language has not changed from the default dialogue database's language.
        /// </summary>
        public static bool IsDefaultLanguage { get { return string.IsNullOrEmpty(Language); } }

        /// <summary>
        /// Maps a SystemLanguage to its lowercase two-letter ISO 639-1 code with a fixed switch.
        /// Any value without a case, such as SystemLanguage.Unknown, returns null. The method
        /// neither reads nor sets Language.
        /// </summary>
        public static string GetLanguage(SystemLanguage systemLanguage)
        {
            switch (systemLanguage)
            {
                case SystemLanguage.Afrikaans:
                    return "af";
                case SystemLanguage.Arabic:
                    return "ar";
                case SystemLanguage.Basque:
                    return "eu";
                case SystemLanguage.Belarusian:
                    return "be";
                case SystemLanguage.Bulgarian:
                    return "bg";
                case SystemLanguage.Catalan:
                    return "ca";
                // Only the plain Chinese value has a case, and it maps to "zh" with no script or
                // region. Any other Chinese enum value falls through to null.
                case SystemLanguage.Chinese:
                    return "zh";
                case SystemLanguage.Czech:
                    return "cs";
                case SystemLanguage.Danish:
                    return "da";
                case SystemLanguage.Dutch:
                    return "nl";
                case SystemLanguage.English:
                    return "en";
                case SystemLanguage.Estonian:
                    return "et";
                case SystemLanguage.Faroese:
                    return "fo";
                case SystemLanguage.Finnish:
                    return "fi";
                case SystemLanguage.French:
                    return "fr";
                case SystemLanguage.German:
                    return "de";
                case SystemLanguage.Greek:
                    return "el";
                case SystemLanguage.Hebrew:
                    return "he";
                case SystemLanguage.Hungarian:
                    return "hu";
                case SystemLanguage.Icelandic:
                    return "is";
                case SystemLanguage.Indonesian:
                    return "id";
                case SystemLanguage.Italian:
                    return "it";
                case SystemLanguage.Japanese:
                    return "ja";
                case SystemLanguage.Korean:
                    return "ko";
                case SystemLanguage.Latvian:
                    return "lv";
                case SystemLanguage.Lithuanian:
                    return "lt";
                // Uses the general Norwegian code rather than a written-form variant.
                case SystemLanguage.Norwegian:
                    return "no";
                case SystemLanguage.Polish:
                    return "pl";
                case SystemLanguage.Portuguese:
                    return "pt";
                case SystemLanguage.Romanian:
                    return "ro";
                case SystemLanguage.Russian:
                    return "ru";
                // SerboCroatian is given the Serbian code.
                case SystemLanguage.SerboCroatian:
                    return "sr";
                case SystemLanguage.Slovak:
                    return "sk";
                case SystemLanguage.Slovenian:
                    return "sl";
                case SystemLanguage.Spanish:
                    return "es";
                case SystemLanguage.Swedish:
                    return "sv";
                case SystemLanguage.Thai:
                    return "th";
                case SystemLanguage.Turkish:
                    return "tr";
                case SystemLanguage.Ukrainian:
                    return "uk";
                case SystemLanguage.Vietnamese:
                    return "vi";
                // LocalizationSelector passes this null straight to DialogueManager.SetLanguage,
                // just as it does for English.
                default:
                    return null;
            }
        }

    }

}
