/*
 * Activates a label for a WheelReward; the struct arrives as a copy.
 */
namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls
{
    public interface IBusterLabel
    {
        void ActivateLabel( WheelReward fortuneReward );
    }
}
