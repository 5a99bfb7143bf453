/*
 * Adds no members to its base; it is a separate type so the block tables can give it its own name.
 */
using System;

namespace Assets.scripts.inGame
{
	[Serializable]
	public class PearlBlockModel : DamageOnNearBurstBlockModel {
	}
}
