using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls
{
	/// <summary>
	/// Plain colour blocks always fall and match in chains of at least three: a colour block saved
	/// as static or with no chain length gets these back.
	/// </summary>
	public class FixBlockParameters : IInGameModelFix
	{
		private const int DEFAULT_MIN_BLOCK_IN_CHAIN = 3;

		public bool FixInGame(InGameModel inGame)
		{
			var hasFix = false;
			foreach (var block in inGame.BlockBank)
			{
				if (block.GetType() != typeof(BlockModel))
				{
					continue;
				}
				if (!block.Dynamic)
				{
					block.Dynamic = true;
					hasFix = true;
				}
				if (block.MinBlockInMatch3 <= 0)
				{
					block.MinBlockInMatch3 = DEFAULT_MIN_BLOCK_IN_CHAIN;
					hasFix = true;
				}
			}
			return hasFix;
		}
	}
}
