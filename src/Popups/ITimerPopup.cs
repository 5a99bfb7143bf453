/*
 * Popup contract with one parameterless RunTimer method.
 */
namespace Popups
{
	public interface ITimerPopup
	{
		void RunTimer();
	}
}
