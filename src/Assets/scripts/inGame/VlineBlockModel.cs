using System;

namespace Assets.scripts.inGame
{
	/// <summary>
	/// Adds no data. Only the type tells this block apart from a plain BlockModel.
	/// </summary>
	[Serializable]
	public class VlineBlockModel : BlockModel
	{
	}
}
