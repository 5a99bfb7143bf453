// Stand-in for the Unity engine: UnassignedReferenceException, thrown for a reference that was not set.
using System;

namespace UnityEngine
{
	public class UnassignedReferenceException : SystemException
	{
		public UnassignedReferenceException(string message) : base(message)
		{
		}
	}
}
