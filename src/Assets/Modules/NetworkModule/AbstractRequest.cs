/*
 * Abstract MonoBehaviour base for network requests: each subclass supplies every IRequest member,
 * namely the completion and failure events, the done flag, connection security, method, type, URL
 * and host details, plus Init and Send.
 */
using System;
using UnityEngine;

namespace Assets.modules.NetworkModule
{
	public abstract class AbstractRequest : MonoBehaviour, IRequest
	{
		protected AbstractRequest()
		{ }

		public abstract event Action<IRequest> RequestComplete;
		public abstract event Action<IRequest> RequestFailed;
		public abstract bool IsDone { get; }
		public abstract bool UseSecureConnection { get; }
		public abstract string RequestMethod { get; }
		public abstract string RequestType { get; }
		public abstract Uri URL { get; }
		public abstract string UserHostAddress { get; }
		public abstract string UserHostName { get; }

		public abstract void Init();

		public abstract void Send();
	}
}
