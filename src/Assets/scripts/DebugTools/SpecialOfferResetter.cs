/*
 * Resets every special offer by zeroing its stored bought-products mask and its timer-start
 * timestamp and stopping its countdown. It then re-runs InitButton on each SpecialOfferButton in
 * the scene so that button visibility follows the cleared state.
 */
using Assets.Modules.utils.singletone;
using Sales;

namespace Assets.Scripts.DebugTools
{
    /// <summary>
    /// Debug tool that resets special offers and their timers
    /// </summary>
	public class SpecialOfferResetter : BaseDebugTool
    {
        protected override void ToolAction()
        {
            var userDataManager = UserDataBinder.Instance;
            var specialOfferManager = ComponentProvider.GetProviderComponent(typeof (SpecialOfferManager)) as SpecialOfferManager;
            var allOffers = specialOfferManager.GetAllSpecialOffers();

            foreach (var offer in allOffers)
            {
                // A zero mask means no product is bought, and a zero timestamp means the timer
                // never started, so availability falls back to the offer's date window.
                userDataManager.SetInt(offer.userData.boughtProductsMaskKey, 0);
                userDataManager.SetInt(offer.userData.timerStartedTimestampKey, 0);
                offer.userData.StopTimer();
            }

            // The buttons are refreshed only after all stored values are cleared, because
            // InitButton reads them to decide visibility.
            var buttons = FindObjectsOfType(typeof (SpecialOfferButton));
            for (int i = 0; i < buttons.Length; i++)
            {
                (buttons[i] as SpecialOfferButton).InitButton();
            }

            CompleteAction();
        }
    }
}
