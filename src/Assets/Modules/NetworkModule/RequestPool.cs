/*
 * Partial MonoBehaviour that implements IRequestPool and keeps its requests in a private list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.modules.NetworkModule
{
	public partial class RequestPool : MonoBehaviour, IRequestPool
	{
		private List<IRequest> Requests;

		public RequestPool()
		{ }

		private IEnumerator HandleRequestPool()
		{
			return null;
		}
	}
}
