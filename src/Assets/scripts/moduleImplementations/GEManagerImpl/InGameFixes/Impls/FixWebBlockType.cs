/*
 * Turns off DamageByPass on every block that uses the web emitter view, and returns true when at
 * least one block was changed.
 */
using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls {
	public class FixWebBlockType : IInGameModelFix {

		public bool FixInGame(InGameModel inGame) {
			var hasFix = false;
			for (int i = 0; i < inGame.BlockBank.Count; i++) {
				var block = inGame.BlockBank[i];
				if (string.Equals(block.View, webBlockView) && block.DamageByPass) {
					block.DamageByPass = false;
					hasFix = true;
				}
			}
			return hasFix;
		}

		/// <summary>
		/// Looked up once from the enum-to-string table when the type is initialized; matching is
		/// exact and case-sensitive.
		/// </summary>
		static string webBlockView = global::Match3Editor.BlockModelProvider.BlockViewEnum2String[
			global::Match3Editor.BlockModelProvider.BlockView.jb_webEmitter];

	}
}
