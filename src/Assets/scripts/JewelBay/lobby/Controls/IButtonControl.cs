/*
 * Minimal contract that lets code trigger a control's click through Click.
 */
namespace Assets.scripts.JewelBay.lobby.Controls
{
	public interface IButtonControl
	{
		void Click();
	}
}
