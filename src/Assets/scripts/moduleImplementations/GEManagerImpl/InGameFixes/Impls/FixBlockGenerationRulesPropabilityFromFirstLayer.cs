/*
 * Rescales generation-rule chances so that, for each block generator cell, the chances of its
 * rules in the lowest layer add up to 1. A first pass resolves every cell's rule ids against the
 * in-game rule list, sums the Chance values per layer and collects the cells whose lowest-layer
 * sum is off by more than 0.001. A second pass repeats that grouping for each collected cell and
 * multiplies its lowest-layer rules by the inverse of their sum. Rules in higher layers are not
 * touched.
 */
using Assets.Modules.utils.TypeUtils;
using Assets.scripts.inGame;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls
{
	public class FixBlockGenerationRulesPropabilityFromFirstLayer : IInGameModelFix
	{
		public FixBlockGenerationRulesPropabilityFromFirstLayer()
		{
		}

		/// <summary>
		/// Returns true only if at least one cell's lowest-layer rules were rescaled. Cells without
		/// known rules, or whose lowest-layer sum is zero, are left as they are.
		/// </summary>
		public bool FixInGame(InGameModel inGame)
		{
			bool hasChanges = false;

			// Rule ids must be unique, because a repeated id makes Add throw.
			var rules_by_ids = new Dictionary<int, Assets.scripts.inGame.blockGenerator.GenerationRulesModel>();
			for(int i = 0; i < inGame.GenerationRulesModels.Count; i++)
			{
				var rule = inGame.GenerationRulesModels[i];
				rules_by_ids.Add(rule.Id, rule);
			}

			List<object> cells = inGame.CellBank.CastTo(typeof(BlockGeneratorCellModel));
			if(rules_by_ids.Count > 0 && cells.Count > 0)
			{
				var badCells = new HashSet<BlockGeneratorCellModel>();

				for(int i = 0; i < cells.Count; i++)
				{
					var srcCell = cells[i] as BlockGeneratorCellModel;

					if(srcCell.GenerationRules.Count > 0)
					{
						var readedRules = new List<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>();
						var readedRulesByLayers = new Dictionary<int, List<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>>();
						var readedRuleLayersProbability = new Dictionary<int, float>();
						// Tracks the smallest LayerId among the cell's resolved rules, since that
						// layer is the only one checked.
						int minLayerId = int.MaxValue;

						for(int j = 0; j < srcCell.GenerationRules.Count; j++)
						{
							int ruleId = srcCell.GenerationRules[j];
							// Ids with no matching rule are skipped, and an id listed twice adds
							// its chance twice to the layer sum.
							if(rules_by_ids.ContainsKey(ruleId))
							{
								var rule = rules_by_ids[ruleId];
								readedRules.Add(rule);

								if(rule.LayerId < minLayerId)
								{
									minLayerId = rule.LayerId;
								}

								if(readedRulesByLayers.ContainsKey(rule.LayerId))
								{
									readedRulesByLayers[rule.LayerId].Add(rule);
									readedRuleLayersProbability[rule.LayerId] += rule.Chance;
								}
								else
								{
									readedRuleLayersProbability.Add(rule.LayerId, rule.Chance);
									readedRulesByLayers.Add(rule.LayerId, new List<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>()
																			   {
																					rule
																			   });
								}
							}
						}

						if(readedRules.Count > 0)
						{
							float probability = readedRuleLayersProbability[minLayerId];

							// The tolerance of 0.001 absorbs float rounding, so a sum of 0.9995
							// passes while 0.99 marks the cell.
							if(Mathf.Abs( probability - 1f ) > 0.001f)
							{
								badCells.Add(srcCell);
							}
						}
					}
				}

				if(badCells.Count >= 0)
				{
					foreach(BlockGeneratorCellModel badCell in badCells)
					{
						if(badCell.GenerationRules.Count > 0)
						{
							var readedRules = new List<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>();
							var readedRulesByLayers = new Dictionary<int, List<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>>();
							var readedRuleLayersProbability = new Dictionary<int, float>();
							int minLayerId = int.MaxValue;

							for(int j = 0; j < badCell.GenerationRules.Count; j++)
							{
								int ruleId = badCell.GenerationRules[j];
								if(rules_by_ids.ContainsKey(ruleId))
								{
									var rule = rules_by_ids[ruleId];
									readedRules.Add(rule);

									if(rule.LayerId < minLayerId)
									{
										minLayerId = rule.LayerId;
									}

									if(readedRulesByLayers.ContainsKey(rule.LayerId))
									{
										readedRulesByLayers[rule.LayerId].Add(rule);
										readedRuleLayersProbability[rule.LayerId] += rule.Chance;
									}
									else
									{
										readedRuleLayersProbability.Add(rule.LayerId, rule.Chance);
										readedRulesByLayers.Add(rule.LayerId, new List<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>()
																			   {
																					rule
																			   });
									}
								}
							}

							if(readedRules.Count > 0)
							{
								float probability = readedRuleLayersProbability[minLayerId];

								// A zero sum can't be scaled, so such cells stay unchanged.
								if(probability != 0f && Mathf.Abs(probability - 1f) > 0.001f)
								{
									// Example: lowest-layer chances 0.2 and 0.3 sum to 0.5, so the
									// multiplier is 2 and they become 0.4 and 0.6.
									float multiplier = 1f / probability;

									for(int j = 0; j < readedRulesByLayers[minLayerId].Count; j++)
									{
										var rule = readedRulesByLayers[minLayerId][j];
										rule.Chance *= multiplier;
									}
									hasChanges = true;
								}
							}
						}
					}
				}
			}

			return hasChanges;
		}
	}
}
