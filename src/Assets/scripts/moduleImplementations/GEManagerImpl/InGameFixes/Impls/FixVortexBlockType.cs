/*
 * Marks every block whose view is the vortex view as dynamic, and returns whether any block had to
 * be changed.
 */
using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls {
	public class FixVortexBlockType : IInGameModelFix {

		public bool FixInGame(InGameModel inGame) {
			bool hasProblem = false;
			foreach (var block in inGame.BlockBank) {
				if(string.Equals(block.View, vortexBlockView) && !block.Dynamic) {
					block.Dynamic = true;
					hasProblem = true;
				}
			}
			return hasProblem;
		}

		/// <summary>
		/// Resolved once, at type initialization, from the enum-to-string table; blocks are matched
		/// by exact, case-sensitive string equality.
		/// </summary>
		static string vortexBlockView = global::Match3Editor.BlockModelProvider.BlockViewEnum2String[
			global::Match3Editor.BlockModelProvider.BlockView.jb_vortex];

	}
}
