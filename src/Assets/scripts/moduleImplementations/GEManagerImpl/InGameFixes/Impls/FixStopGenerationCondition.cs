using System.Collections.Generic;
using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls
{
	/// <summary>
	/// Clears (sets to -1) a generation rule's stop condition that names no win condition of the
	/// level, so the rule is never stopped by a condition that cannot be met.
	/// </summary>
	public class FixStopGenerationCondition : IInGameModelFix
	{
		public bool FixInGame(InGameModel inGame)
		{
			var winConditionIds = new HashSet<int>();
			foreach (var winCondition in inGame.WinConditionModels)
			{
				winConditionIds.Add(winCondition.Id);
			}

			var hasFix = false;
			foreach (var rule in inGame.GenerationRulesModels)
			{
				if (rule.StopGenerationCondition < 0 || winConditionIds.Contains(rule.StopGenerationCondition))
				{
					continue;
				}
				rule.StopGenerationCondition = -1;
				hasFix = true;
			}
			return hasFix;
		}
	}
}
