/*
 * Error contract that exposes a message string through Msg.
 */
namespace Match3Editor.ServerApi
{
	public interface IServerError
	{
		string Msg { get; }
	}
}
