/*
 * Walks every generation rule, clamps an out-of-range chance only on rules whose blocks include a
 * TNT block, and reports whether any rule changed.
 */
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls
{
	/// <summary>
	/// Keeps the chance of every rule that generates TNT blocks between 0 and 1.
	/// </summary>
	public class FixTntChance : IInGameModelFix
	{
		public bool FixInGame(InGameModel inGame)
		{
			var hasFix = false;
			foreach (var rule in inGame.GenerationRulesModels)
			{
				// && binds tighter than ||, so a rule is skipped when its chance is in range or it
				// makes no TNT; e.g. 1.5 on a TNT rule becomes 1.
				if (rule.Chance >= 0f && rule.Chance <= 1f || !GeneratesTnt(inGame, rule))
				{
					continue;
				}
				rule.Chance = Mathf.Clamp01(rule.Chance);
				hasFix = true;
			}
			return hasFix;
		}

		private static bool GeneratesTnt(InGameModel inGame, Assets.scripts.inGame.blockGenerator.GenerationRulesModel rule)
		{
			foreach (var blockId in rule.Blocks)
			{
				if (inGame.GetModelById<BlockModel>(blockId) is TntBlockModel)
				{
					return true;
				}
			}
			return false;
		}
	}
}
