/*
 * Declares a pre-exit popup type that adds nothing to its PreExitPopup base.
 */
namespace Assets.scripts.JewelBay.popups.preExitPopup
{
    public class JbPreExitPopup : PreExitPopup
    {
    }
}
