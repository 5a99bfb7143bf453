using Assets.Modules.PopupManager;
using Assets.scripts.JewelBay.Controllers;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The shipped texts (Resources/Localization.csv) in the languages the game offers, chosen as the player chooses them.
    public class LocalizationTests
    {
        // A label of a scene, localized by its key.
        private static UILabel Label(string key)
        {
            var label = World.Add<UILabel>(null, key);
            label.gameObject.AddComponent<UILocalize>().key = key;
            Engine.RunFrames(1);
            return label;
        }

        [Fact]
        public void AChosenLanguageShowsItsTextsAndIsKeptAfterARestart()
        {
            string persistent = World.Start();
            try
            {
                var label = Label("gs_hint1_1");
                string english = label.text;
                Assert.NotEqual("gs_hint1_1", english);

                // The language popup's Russian button.
                ChangeLanguagePopup.ChangeLanguageInPrefs(SystemLanguage.Russian);
                Assert.Equal("Russian", Localization.language);
                Assert.StartsWith("Поменяй", label.text);

                // The next start is a new process: its texts are read anew, and the first scene's selector applies the
                // choice it finds in the prefs.
                World.Start(persistent);
                Localization.localizationFileName = null;
                Assert.Null(Localization.language);
                Localization.localizationFileName = "Localization";
                new GameObject("localization").AddComponent<LocalizationSelector>();
                Assert.Equal("Russian", Localization.language);
                Assert.StartsWith("Поменяй", Label("gs_hint1_1").text);
            }
            finally
            {
                Localization.language = "English";
            }
        }
    }
}
