using UnityEngine;

namespace Bonuses
{
	/// <summary>
	/// A place on screen rewards fly to, such as the gold counter, found by destinationName.
	/// </summary>
	public class FlyingRewardDestination : MonoBehaviour
	{
		public string destinationName;
	}
}
