using System;

namespace Assets.modules.NetworkModule
{
	/// <summary>
	/// A request that a pool sends and watches; it reports the end through one of its two events.
	/// </summary>
	public interface IRequest
	{
		event Action<IRequest> RequestComplete;
		event Action<IRequest> RequestFailed;
		bool IsDone { get; }
		bool UseSecureConnection { get; }
		string RequestMethod { get; }
		string RequestType { get; }
		Uri URL { get; }
		string UserHostAddress { get; }
		string UserHostName { get; }

		void Init();

		void Send();
	}
}
