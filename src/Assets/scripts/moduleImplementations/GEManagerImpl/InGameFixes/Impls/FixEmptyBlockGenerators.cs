using System.Collections.Generic;
using Assets.Modules.utils.TypeUtils;
using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls
{
	/// <summary>
	/// Gives every block generator cell that has no generation rules all rules of the level, so no
	/// generator stays idle.
	/// </summary>
	public class FixEmptyBlockGenerators : IInGameModelFix
	{
		public bool FixInGame(InGameModel inGame)
		{
			if (inGame.GenerationRulesModels.Count == 0)
			{
				return false;
			}

			var hasFix = false;
			var cells = inGame.CellBank.CastTo(typeof(BlockGeneratorCellModel));
			for (int i = 0; i < cells.Count; i++)
			{
				var cell = cells[i] as BlockGeneratorCellModel;
				if (cell.GenerationRules != null && cell.GenerationRules.Count > 0)
				{
					continue;
				}
				cell.GenerationRules = new List<int>();
				foreach (var rule in inGame.GenerationRulesModels)
				{
					cell.GenerationRules.Add(rule.Id);
				}
				hasFix = true;
			}
			return hasFix;
		}
	}
}
