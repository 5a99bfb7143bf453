/*
 * Debug panel for karma. On enable, the label shows the profile's currentKarma, or the text "null"
 * when no profile controller is provided. The set button parses the label back into baseKarma and
 * zeroes the override attempts counter.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Toast;
using Assets.scripts.Controllers.UserProfileControllers;

namespace Assets.Scripts.DebugTools
{
    public class KarmaChanger : BaseDebugComponent
    {
        [UnityEngine.SerializeField]
        public UILabel amountLabel;

        private IUserProfileController userProfile;

        private void OnEnable()
        {
            userProfile = (IUserProfileController)ComponentProvider.GetProviderComponent(typeof(IUserProfileController));

            if (userProfile == null)
            {
                amountLabel.text = "null";
                return;
            }

            amountLabel.text = userProfile.UserProfile.currentKarma.ToString();
        }

        public void OnSetButtonClick()
        {
            float karma;
            // The text is trimmed and parsed as a float with the current culture. The "null"
            // placeholder fails to parse and shows an error toast.
            if (!float.TryParse(amountLabel.text.Trim(), out karma))
            {
                Toast.Log("Unable to parse value", Toast.LogLevel.Error, 4f);
                return;
            }

            userProfile.UserProfile.baseKarma = karma;

            userProfile.UserProfile.carmaOverrideAttemptsLeft = 0;
        }
    }
}
