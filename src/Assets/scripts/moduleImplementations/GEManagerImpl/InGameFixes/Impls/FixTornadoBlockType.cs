/*
 * Clears the IsReplaced flag on every tornado block in the model's block bank and reports whether
 * any block was changed.
 */
using Assets.Modules.utils.TypeUtils;
using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls {
	public class FixTornadoBlockType : IInGameModelFix {

		public bool FixInGame(InGameModel inGame) {
			var hasFix = false;
			var blocks = inGame.BlockBank.CastTo(typeof(TornadoBlockModel));
			for (int i = 0; i < blocks.Count; i++) {
				var tornadoBlock = blocks[i] as TornadoBlockModel;
				if (!tornadoBlock.IsReplaced)
					continue;
				tornadoBlock.IsReplaced = false;
				hasFix = true;
			}
			// True only when at least one flag was cleared, so running the fix again on the same
			// model returns false.
			return hasFix;
		}

	}

}
