/*
 * Block subtype adding no members; only its type distinguishes it.
 */
using System;

namespace Assets.scripts.inGame
{
	[Serializable]
	public class HlineBlockModel : BlockModel
	{
	}
}
