/*
 * Holds two inspector-set names for a flying reward: its destination and preset.
 */
using UnityEngine;

namespace Bonuses
{
	public class FlyingRewardDescriptionComponent : MonoBehaviour
	{
		public string destinationName;
		public string presetName;
	}

}
