/*
 * Picks the game's language once, in Awake, and passes it to the audio manager, the dialogue
 * system and NGUI's Localization. The language is the system language when _useSystemLanguage is
 * set. Otherwise it is the value saved in PlayerPrefs, or the system language if nothing is saved.
 * The choice is saved back in every case. NGUI gets the known language whose name matches the
 * enum, else _defaultLanguage if that is listed, else the first listed language.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controllers
{
    public class LocalizationSelector : MonoBehaviour
    {
        public const string PLAYER_PREFS_KEY = "chosenLanguage";

        [SerializeField]
        private SystemLanguage _language;
        [SerializeField]
        private bool _useSystemLanguage;
        [SerializeField]
        private SystemLanguage _defaultLanguage = SystemLanguage.English;

        private void Awake()
        {
            if (_useSystemLanguage)
            {
                _language = Application.systemLanguage;
            }
            else
            {
                // if language is saved in preferences
                if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY))
                {
                    // Stored as the enum's integer value, so it is cast straight back.
                    _language = (SystemLanguage)PlayerPrefs.GetInt(PLAYER_PREFS_KEY);
                }
                else
                {
                    _language = Application.systemLanguage;
                }
            }

            // save localization to player prefs
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY, (int)_language);
            // Writes the prefs to storage now rather than waiting for the application to quit.
            PlayerPrefs.Save();

            // search in available languages
            string highlightLanguage = null;
            for (int i = 0; i < Localization.knownLanguages.Length; i++)
            {
                string lang = Localization.knownLanguages[i];
                // Exact, case-sensitive match against the enum name: SystemLanguage.French must be
                // listed as "French".
                if (lang == Enum.GetName(_language.GetType(), _language))
                {
                    highlightLanguage = lang;
                    break;
                }
            }

        // The audio manager receives the chosen language even when NGUI has no text for it.
        Singleton<AudioManager>.Instance.DynamicLanguage = _language;

            // set dialogue language, English is the default
            if (_language != SystemLanguage.English)
            {
                // GetLanguage returns null for languages without a code, so those reach
                // SetLanguage with the same argument as English.
                DialogueManager.SetLanguage(DialogueLocalization.GetLanguage(_language));
            }
            else
            {
                DialogueManager.SetLanguage(null);
            }

            // installed language is supported - apply it
            if (highlightLanguage != null)
            {
                Localization.language = highlightLanguage;
            }
            else
            {
                // else set default language
                string defaultLanguage = Enum.GetName(_language.GetType(), _defaultLanguage);
                // The loop takes only element 0. The value stays null when the list is empty.
                string firstLanguageInTheList = null;
                for (int i = 0; i < Localization.knownLanguages.Length; i++)
                {
                    string lang = Localization.knownLanguages[i];
                    firstLanguageInTheList = lang;
                    break;
                }

                bool isDefaultLanguageSupported = false;
                for (int i = 0; i < Localization.knownLanguages.Length; i++)
                {
                    string lang = Localization.knownLanguages[i];
                    if ( System.Object.Equals(lang, defaultLanguage))
                    {
                        isDefaultLanguageSupported = true;
                        break;
                    }
                }

                // highlightLanguage is always null on this branch, so this picks the default when
                // it is listed and the first language otherwise. For example, an English default
                // with the list ["German", "French"] gives "German".
                highlightLanguage = (highlightLanguage == null && isDefaultLanguageSupported) ? defaultLanguage : firstLanguageInTheList;
                // With no known languages, Localization.language is left unchanged.
                if (highlightLanguage == null) return;
                Localization.language = highlightLanguage;
            }
        }
    }
}
