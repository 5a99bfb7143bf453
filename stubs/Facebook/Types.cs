// Stand-in for the Facebook SDK (Facebook.Unity): the result interfaces the SDK's callbacks receive, the
// Graph call methods and the app request action types, as the game uses them.
namespace Facebook.Unity
{
	public interface IResult
	{
		// Null when the call succeeded.
		string Error { get; }

		// The answer as JSON text.
		string RawResult { get; }

		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }

		string TargetUrl { get; }
	}

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public enum OGActionType
	{
		SEND,
		ASKFOR,
		TURN
	}
}
