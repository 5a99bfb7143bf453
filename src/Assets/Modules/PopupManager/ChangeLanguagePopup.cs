/*
 * Shows a row of language buttons, saves the chosen language, and pushes it to audio, dialogue and
 * NGUI text. Every button handler goes through OnLanguageButtonClicked. That method applies the
 * choice through the static ChangeLanguagePopup.ChangeLanguageInPrefs and then redraws the on/off
 * button pairs. Awake redraws the pairs from the saved value when the popup is created. The int
 * stored under "chosenLanguage" is the state shared between runs, and because
 * ChangeLanguageInPrefs is public and static it can switch the language without the popup being
 * open.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.Scripts.Popups;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Modules.PopupManager
{
    public class ChangeLanguagePopup : BaseNGUIPopup
    {
        /// <summary>
        /// Pairs a language with two objects, and exactly one of the two is shown depending on
        /// whether that language is the current one.
        /// </summary>
        [Serializable]
        private class LanguageButtons
        {
            [SerializeField]
            public SystemLanguage language;
            [SerializeField]
            public GameObject onButton;
            [SerializeField]
            public GameObject offButton;
        }

        [SerializeField]
        private LanguageButtons[] languages;

        /// <summary>
        /// Saves and applies the language first, then updates this popup's buttons, because
        /// OnLanguageChanged itself touches no settings.
        /// </summary>
        public void OnLanguageButtonClicked(SystemLanguage language)
        {
            ChangeLanguageInPrefs(language);
            OnLanguageChanged(language);
        }

        public void OnEnglishButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.English);
        }

        public void OnRussianButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.Russian);
        }

        public void OnFrenchButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.French);
        }

        public void OnItalianButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.Italian);
        }

        public void OnGermanButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.German);
        }

        public void OnSpanishButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.Spanish);
        }

        public void OnPortugueseButtonClick()
        {
            OnLanguageButtonClicked(SystemLanguage.Portuguese);
        }

        protected override void Awake()
        {
            base.Awake();

            // GetInt returns 0 when nothing has been saved yet, and that 0 is cast to
            // SystemLanguage like any stored value, so the button states then follow whichever
            // language has the value 0.
            SystemLanguage storedLaguage = (SystemLanguage)PlayerPrefs.GetInt("chosenLanguage");
            OnLanguageChanged(storedLaguage);
        }

        /// <summary>
        /// Sets both objects of every entry explicitly, so a language that is not listed in
        /// languages leaves every entry in its off state.
        /// </summary>
        private void OnLanguageChanged(SystemLanguage lang)
        {
            for (int i = 0; i < languages.Length; i++)
            {
                if (lang == languages[i].language)
                {
                    languages[i].onButton.SetActive(true);
                    languages[i].offButton.SetActive(false);
                }
                else
                {
                    languages[i].onButton.SetActive(false);
                    languages[i].offButton.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The value is written and flushed with PlayerPrefs.Save before it is applied.
        /// </summary>
        public static void ChangeLanguageInPrefs(SystemLanguage language)
        {
            PlayerPrefs.SetInt("chosenLanguage", (int)language);
            PlayerPrefs.Save();

            ChangeLanguage(language);
        }

        /// <summary>
        /// NGUI identifies languages by name strings, so the enum name is matched against
        /// Localization.knownLanguages; for example SystemLanguage.French gives "French". With no
        /// match, currentLang stays null and only audio and dialogue switch.
        /// </summary>
        private static void ChangeLanguage(SystemLanguage language)
        {
            string currentLang = null;

            for (int i = 0; i < Localization.knownLanguages.Length; i++)
            {
                string lang = Localization.knownLanguages[i];
                if (lang == Enum.GetName(language.GetType(), language))
                {
                    currentLang = lang;
                    break;
                }
            }

            AudioManager.Instance.DynamicLanguage = language;
            // English skips the DialogueLocalization mapping and sets a null language, while every
            // other language is passed through that mapping.
            if (language != SystemLanguage.English)
            {
                DialogueManager.SetLanguage(DialogueLocalization.GetLanguage(language));
            }
            else
            {
                DialogueManager.SetLanguage(null);
            }

            // Change NGUI
            if (currentLang != null)
            {
                Localization.language = currentLang;
                // Setting Localization.language leaves labels that are already built unchanged, so
                // each UILocalize found is told to reload its text; FindObjectsOfType returns only
                // active objects.
                UnityEngine.Object[] objects = FindObjectsOfType(typeof(UILocalize));
                for (int i = objects.Length - 1; i >= 0; i--)
                    (objects[i] as UILocalize).OnLocalize();

                // Start is called again directly so each active switcher re-runs its setup for the
                // new language.
                objects = FindObjectsOfType(typeof(LocaleObjectSwitcher));
                for (int i = objects.Length - 1; i >= 0; i--)
                    (objects[i] as LocaleObjectSwitcher).Start();
            }
        }
    }
}
