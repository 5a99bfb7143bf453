/*
 * Builds a SimpleGenerator for each grid position that has a block generator cell, mirroring that
 * cell's spawn rules for the adaptive gameplay code. CreateSimpleGeneratorMap asks the scene's
 * BlockGeneratorCellStrategy for the generator cell at every row and column, and calls
 * CreateSimpleGenerator for those that have rules. Positions without one stay null.
 * CreateSimpleGenerator folds a cell's active rules into parallel arrays: block codes with their
 * summed chances and limits, and decorator codes with their chances. Every generator shares the
 * one System.Random passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.cells.behaviours;
using Assets.scripts.inGame.blockGenerator;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.scripts.inGame.AdaptiveGameplay.SimpleGeneratorMapFactory
{
    public class InGameSimpleGeneratorMapFactory : ISimpleGeneratorMapFactory
    {
        private readonly AbstractInGameCycleController inGameCycleController;
        private readonly System.Random random;

        public InGameSimpleGeneratorMapFactory(AbstractInGameCycleController inGameCycleController, System.Random random)
        {
            this.inGameCycleController = inGameCycleController;
            this.random = random;
        }

        public SimpleGenerator[,] CreateSimpleGeneratorMap(params object[] args)
        {
            var generatorStrategy = SceneComponentProvider.GetComponent(typeof(BlockGeneratorCellStrategy)) as BlockGeneratorCellStrategy;
            var generatorMap = new SimpleGenerator[GameState.NUM_ROWS, GameState.NUM_COLS];
            // A missing strategy or controller gives an all-null map instead of an exception.
            if (generatorStrategy == null || inGameCycleController == null)
            {
                return generatorMap;
            }

            var generatorModelId = new List<int>();
            var generatorModels = inGameCycleController.CellModelBank.GetModels(typeof(CellModel));
            foreach (var generatorModel in generatorModels)
            {
                if (!(generatorModel is BlockGeneratorCellModel inGamemodel)) continue;
                generatorModelId.Add(inGamemodel.Id);
            }

            for (int r = 0; r < GameState.NUM_ROWS; r++)
            {
                for (int c = 0; c < GameState.NUM_COLS; c++)
                {
                    BlockGeneratorCell generatorCell = generatorStrategy.GetGeneratorCell(r, c);
                    if (generatorCell == null || generatorCell.cellModel == null) continue;
                    var blockGeneratorCellModel = (BlockGeneratorCellModel) generatorCell.cellModel;
                    if (blockGeneratorCellModel.GenerationRules.Count <= 0) continue;
                    generatorMap[r, c] = CreateSimpleGenerator(blockGeneratorCellModel);
                }
            }

            return generatorMap;
        }

        /// <summary>
        /// Rules are grouped by the code their first block's view maps to, so two rules for the
        /// same block code add their chances into one entry.
        /// </summary>
        private SimpleGenerator CreateSimpleGenerator(BlockGeneratorCellModel cellModel)
        {
            var generatorStrategy = SceneComponentProvider.GetComponent(typeof(BlockGeneratorCellStrategy)) as BlockGeneratorCellStrategy;
            float hexBlockDecoratorChance = 0;
            float sumChance = 0;
            int intWithHexCounter = 0;
            var blockSumChance = new Dictionary<byte, float>();
            var blockMinimums = new Dictionary<byte, int>();
            var blockDecoratorSumChance = new Dictionary<int, float>();
            foreach (var generationRuleId in cellModel.GenerationRules)
            {
                GenerationRulesModel generationRulesModel = inGameCycleController.BlockGenerationRuleModelBank.getModelById(generationRuleId) as GenerationRulesModel;
                BlockModel blockModel = inGameCycleController.BlockModelBank.getModelById(generationRulesModel.Blocks[0]) as BlockModel;
                // Rules the strategy reports as stopped are left out of both the block and the
                // decorator chances.
                if (generatorStrategy.IsStoppedRule(generationRulesModel)) continue;

                byte block;
                if (GameStateFactory.GameStateMaps.blockMap.TryGetValue(blockModel.View, out block))
                {
                    if (!blockMinimums.ContainsKey(block))
                    {
                        blockMinimums[block] = -1;
                    }

                    sumChance += generationRulesModel.Chance;
                    // For a repeated block code, the limit keeps the larger MaxOnGrid; rules with
                    // 3 and 5 give 5.
                    if (blockSumChance.ContainsKey(block))
                    {
                        blockSumChance[block] += generationRulesModel.Chance;
                        blockMinimums[block] = Math.Max(blockMinimums[block], generationRulesModel.MaxOnGrid);
                    }
                    else
                    {
                        blockSumChance.Add(block, generationRulesModel.Chance);
                        blockMinimums[block] = generationRulesModel.MaxOnGrid;
                    }

                    // With LimitTargetGeneration on, only conditions of exactly type
                    // WinConditionGetSomeBlock pass the GetType test, so subclasses do not. A
                    // matching condition whose TargetBlock is this block lowers the limit. It
                    // drops to 0 once isEnoughGenerated is set. Otherwise it drops to cBlockCount
                    // when that is smaller and the rule's first block is among TargetBlocks.
                    if (inGameCycleController.CurrentLvl.InGame.LimitTargetGeneration)
                    {
                        foreach (var wc in inGameCycleController.CurrentWinConditions)
                        {
                            if (wc.GetType() != typeof(WinConditionGetSomeBlock))
                                continue;
                            var wcmodel = (BlockWinConditionModel) wc.winConditionModel;
                            if (wcmodel == null || wcmodel.TargetBlock != blockModel.Id) continue;

                            var tempwc = (WinConditionGetSomeBlock) wc;
                            if (tempwc.isEnoughGenerated)
                            {
                                blockMinimums[block] = 0;
                                continue;
                            }

                            foreach (var blockId in wcmodel.TargetBlocks)
                            {
                                if (blockId != generationRulesModel.Blocks[0]) continue;
                                int newMin = ((WinConditionGetSomeBlock) wc).cBlockCount;
                                if (newMin < blockMinimums[block])
                                    blockMinimums[block] = newMin;
                            }
                        }
                    }
                }


                int blockDecorator;
                if (GameStateFactory.GameStateMaps.blockDecoratorMap.TryGetValue(blockModel.View, out blockDecorator))
                {
                    // Decorator code 256 is pooled apart from the others and later averaged over
                    // the rules that carry it.
                    if (blockDecorator == 256)
                    {
                        hexBlockDecoratorChance += generationRulesModel.Chance;
                        intWithHexCounter++;
                    }
                    else if (blockDecoratorSumChance.ContainsKey(blockDecorator))
                    {
                        blockDecoratorSumChance[blockDecorator] += generationRulesModel.Chance;
                    }
                    else
                    {
                        blockDecoratorSumChance.Add(blockDecorator, generationRulesModel.Chance);
                    }
                }
            }


            if (intWithHexCounter > 0)
            {
                hexBlockDecoratorChance /= intWithHexCounter;
            }

            // The averaged chance for 256 is carved out of the others: each other decorator chance
            // is scaled by one minus it, then 256 is added with that chance. Two such rules at 0.2
            // and 0.4 average 0.3, so another decorator at 0.5 becomes 0.35.
            if (hexBlockDecoratorChance > 0)
            {
                // Keys are copied to a list first, because assigning through the indexer while
                // enumerating the dictionary's own Keys can invalidate the enumerator.
                foreach (var decoratorId in new List<int>(blockDecoratorSumChance.Keys))
                {
                    blockDecoratorSumChance[decoratorId] *= 1 - hexBlockDecoratorChance;
                }

                blockDecoratorSumChance.Add(256, hexBlockDecoratorChance);
            }

            // A Dictionary enumerates Keys and Values in the same order, so gBlocks, gChances and
            // blockMin line up index by index, as do dBlocks and dChances.
            List<byte> gBlocks = new List<byte>();
            foreach (var block in blockSumChance.Keys)
            {
                gBlocks.Add(block);
            }

            List<float> gChances = new List<float>();
            foreach (var chance in blockSumChance.Values)
            {
                gChances.Add(chance);
            }

            List<int> dBlocks = new List<int>();
            foreach (var dBlock in blockDecoratorSumChance.Keys)
            {
                dBlocks.Add(dBlock);
            }

            List<float> dChances = new List<float>();
            foreach (var dChance in blockDecoratorSumChance.Values)
            {
                dChances.Add(dChance);
            }

            List<int> blockMin = new List<int>();
            foreach (var block in blockSumChance.Keys)
            {
                blockMin.Add(blockMinimums[block]);
            }

            // The arrays are passed in this order: block codes, block chances, decorator codes,
            // decorator chances, per-block limits, then the shared random.
            return new SimpleGenerator(gBlocks.ToArray(), gChances.ToArray(), dBlocks.ToArray(), dChances.ToArray(), blockMin.ToArray(), random);
        }
    }
}
