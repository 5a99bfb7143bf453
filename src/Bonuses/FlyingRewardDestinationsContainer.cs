using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Bonuses
{
	/// <summary>
	/// The destinations of flying rewards on the current screen. It registers itself while it is
	/// alive, so the animations find the one of the scene shown.
	/// </summary>
	public class FlyingRewardDestinationsContainer : MonoBehaviour
	{
		public List<FlyingRewardDestination> destinations = new List<FlyingRewardDestination>();

		/// <summary>
		/// The first active destination with the name, or null.
		/// </summary>
		public FlyingRewardDestination GetDestination(string destinationName)
		{
			return destinations.Find(d => d != null && d.destinationName == destinationName && d.gameObject.activeInHierarchy);
		}

		private void Awake()
		{
			ComponentProvider.RegisterComponent(typeof(FlyingRewardDestinationsContainer), this);
		}
	}
}
