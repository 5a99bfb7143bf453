/*
 * Error contract that exposes a message string through Msg, separate from the same-named editor
 * interface.
 */
namespace ServerStorage
{
	public interface IServerError
	{
		string Msg { get; }
	}
}
