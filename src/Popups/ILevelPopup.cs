/*
 * Popup contract configured from a single LvlModel through SetUp.
 */
namespace Popups
{
	public interface ILevelPopup
	{
		void SetUp(LvlModel lvl);
	}
}
