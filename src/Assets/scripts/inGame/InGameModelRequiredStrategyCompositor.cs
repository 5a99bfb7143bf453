/*
 * Builds and holds the strategies that load and save in-game models from JSON, one per model
 * family: cells, blocks, in-game resources, win conditions, cell positions and block generation
 * rules. InstantiateStrategies must run first, and until then every getter returns null. The four
 * ModelJsonStrategyDelegate instances each read a model's "type" field, turn it into a concrete
 * Type through the matching EditorMaps table, and hand each group to the strategy registered for
 * that Type here. Within one init method a single sub-strategy object serves every listed type.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System;
using UnityEngine;

namespace Assets.scripts.inGame
{
    public class InGameModelRequiredStrategyCompositor
    {
        /// <summary>
        /// The four delegates dispatch by the "type" field. The cell-position and
        /// block-generation-rule fields hold concrete strategies that are used without that
        /// dispatch.
        /// </summary>
        private ModelJsonStrategyDelegate _cellModelStrategy;
        private ModelJsonStrategyDelegate _blockModelStrategy;
        private ModelJsonStrategyDelegate _inGameResourceModelStrategy;
        private ModelJsonStrategyDelegate _winConditionModelStrategy;
        private SimpleJsonGridObjectModelProviderStrategy _cellPositionModelStrategy;
        private ReflectionJsonModelProviderStrategy _blockGenerationRuleModelStrategy;

        #region getters,setters
        /// <summary>
        /// Exposed as the common AbstractModelProviderStrategy type, so callers don't depend on
        /// which concrete strategy backs each family; because the getters are virtual, a subclass
        /// can return other strategies.
        /// </summary>
        public virtual AbstractModelProviderStrategy cellModelStrategy => _cellModelStrategy;
        public virtual AbstractModelProviderStrategy blockModelStrategy => _blockModelStrategy;
        public virtual AbstractModelProviderStrategy inGameResourceModelStrategy => _inGameResourceModelStrategy;
        public virtual AbstractModelProviderStrategy winConditionModelStrategy => _winConditionModelStrategy;

        public virtual AbstractModelProviderStrategy cellPositionModelStrategy => _cellPositionModelStrategy;
        public virtual AbstractModelProviderStrategy blockGenerationRuleModelStrategy => _blockGenerationRuleModelStrategy;
        #endregion

        #region api 
        /// <summary>
        /// Each call replaces all six strategies with fresh instances, so references taken from the
        /// getters earlier keep pointing at the old objects. Each strategy is created and
        /// configured before the next one is made. Each init method builds its own sub-strategies,
        /// so the order of the six pairs carries no dependency.
        /// </summary>
        public virtual void InstantiateStrategies()
        {
            _cellModelStrategy = new ModelJsonStrategyDelegate();
            initCellModelStrategy(_cellModelStrategy);

            _blockModelStrategy = new ModelJsonStrategyDelegate();
            initBlockModelStrategy(_blockModelStrategy);

            _cellPositionModelStrategy = new SimpleJsonGridObjectModelProviderStrategy();
            initCellPosModelStrategy(_cellPositionModelStrategy);

            _inGameResourceModelStrategy = new ModelJsonStrategyDelegate();
            initInGameResourceModelStrategy(_inGameResourceModelStrategy);
            
            _winConditionModelStrategy = new ModelJsonStrategyDelegate();
            initWinConditionModelStrategy(_winConditionModelStrategy);

            _blockGenerationRuleModelStrategy = new ReflectionJsonModelProviderStrategy();
            initBlockGenerationRuleModelStrategy(_blockGenerationRuleModelStrategy);
        }
        public void ReleaseStrategies(List<AbstractModelProviderStrategy> strategies)
        {
        }
        #endregion
        #region inner logic
        /// <summary>
        /// Configures cell loading. The JSON "type" value is looked up in EditorMaps.CellModelTypes
        /// to get a Type, and that Type must also be a key below; otherwise that group logs a
        /// warning and the whole array loads as null. Adding a cell type therefore takes an entry
        /// in both tables.
        /// </summary>
        private void initCellModelStrategy(ModelJsonStrategyDelegate cellModelStrategy)
        {
            // One grid-object strategy instance is shared by all fourteen cell types listed.
            SimpleJsonGridObjectModelProviderStrategy simpleProviderStrategy = new SimpleJsonGridObjectModelProviderStrategy();

            // Lookup is by exact Type, not by inheritance, so each concrete cell class needs its
            // own line even though all of them map to the same strategy.
            cellModelStrategy.Init("type", EditorMaps.CellModelTypes, new Dictionary<Type, AbstractModelProviderStrategy>()
                {
                    { typeof(CellModel), simpleProviderStrategy },
                    { typeof(SimpleCellModel), simpleProviderStrategy },
                    { typeof(BlockCatchCellModel), simpleProviderStrategy },
                    { typeof(BlockGeneratorCellModel), simpleProviderStrategy },
                    { typeof(TeleportInCellModel), simpleProviderStrategy },
                    { typeof(TeleportOutCellModel), simpleProviderStrategy },
                    { typeof(PlagueGeneratorCellModel), simpleProviderStrategy },
                    { typeof(HoneyCellModel), simpleProviderStrategy },
                    { typeof(MilkCellModel), simpleProviderStrategy },
                    { typeof(BearCellModel), simpleProviderStrategy },
                    { typeof(WallCellModel), simpleProviderStrategy },
                    { typeof(CarpetCellModel), simpleProviderStrategy },
                    { typeof(ArisingBlockGeneratorCellModel), simpleProviderStrategy },
                    { typeof(IvyCellModel), simpleProviderStrategy },
                });
        }
        /// <summary>
        /// Uses the same scheme for blocks through EditorMaps.BlockModelTypes, with one shared
        /// grid-object strategy for all forty-eight listed types. On save,
        /// ModelJsonStrategyDelegate groups models by model.GetType(). A block class derived from a
        /// listed one, such as AppleBlockModel from AutoCollectingBlockModel, is therefore found
        /// only through its own entry.
        /// </summary>
        private void initBlockModelStrategy(ModelJsonStrategyDelegate blockModelStrategy)
        {
            SimpleJsonGridObjectModelProviderStrategy simpleProviderStrategy = new SimpleJsonGridObjectModelProviderStrategy();

            // The key field is "type", and each key string must resolve to a Type that has a line
            // here.
            blockModelStrategy.Init("type", EditorMaps.BlockModelTypes, new Dictionary<Type, AbstractModelProviderStrategy>()
                {
                    { typeof(BlockModel), simpleProviderStrategy },
                    { typeof(ClimberBlockModel), simpleProviderStrategy },
                    { typeof(HlineBlockModel), simpleProviderStrategy },
                    { typeof(VlineBlockModel), simpleProviderStrategy },
                    { typeof(BombBlockModel), simpleProviderStrategy },
                    { typeof(HelperBlockModel), simpleProviderStrategy },
                    { typeof(DamageOnNearBurstBlockModel), simpleProviderStrategy },
                    { typeof(UnShufflableBlockModel), simpleProviderStrategy },
                    { typeof(CellGeneratorBlockModel), simpleProviderStrategy },
                    { typeof(UdModificationApplyBlockModel), simpleProviderStrategy },
                    { typeof(StripBlockModel), simpleProviderStrategy },
                    { typeof(CrossBlockModel), simpleProviderStrategy },
                    { typeof(FireworkBlockModel), simpleProviderStrategy },
                    { typeof(BigBombBlockModel), simpleProviderStrategy },
                    { typeof(TntBombBlockModel), simpleProviderStrategy },
                    { typeof(BigTntBombBlockModel), simpleProviderStrategy },
                    { typeof(TntBlockModel), simpleProviderStrategy },
                    { typeof(MulticolorBlockModel), simpleProviderStrategy },
                    { typeof(ColorShuffleBlockModel), simpleProviderStrategy },
                    { typeof(MovableBlockModel), simpleProviderStrategy },
                    { typeof(CrabBlockModel), simpleProviderStrategy },
                    { typeof(CompositionBlockModel), simpleProviderStrategy },
                    { typeof(TornadoBlockModel), simpleProviderStrategy },
                    { typeof(CrabGeneratorBlockModel), simpleProviderStrategy },
                    { typeof(IceGeneratorBlockModel), simpleProviderStrategy },
                    { typeof(LabelGeneratorBlockModel), simpleProviderStrategy },
                    { typeof(ShufflerBlockModel), simpleProviderStrategy },
                    { typeof(SharkBlockModel), simpleProviderStrategy },
                    { typeof(BucketBlockModel), simpleProviderStrategy },
                    { typeof(StingrayBlockModel), simpleProviderStrategy },
                    { typeof(LampBlockModel), simpleProviderStrategy },
                    { typeof(TurtleBlockModel), simpleProviderStrategy },
                    { typeof(PearlBlockModel), simpleProviderStrategy },
                    { typeof(MovesChangeBlockModel), simpleProviderStrategy },
                    { typeof(RockBlockModel), simpleProviderStrategy },
                    { typeof(AutoCollectingBlockModel), simpleProviderStrategy },
                    { typeof(FireworksBoxBlockModel), simpleProviderStrategy },
                    { typeof(FireflyJarBlockModel), simpleProviderStrategy },
                    { typeof(FireflyBlockModel), simpleProviderStrategy },
                    { typeof(ButterflyBlockModel), simpleProviderStrategy },
                    { typeof(AppleBasketBlockModel), simpleProviderStrategy },
                    { typeof(AppleBlockModel), simpleProviderStrategy },
                    { typeof(JellyBlockModel), simpleProviderStrategy},
                    { typeof(SupriseBlockModel), simpleProviderStrategy },
                    { typeof(ArisingBlockModel), simpleProviderStrategy },
                    {typeof (TowelRollBlockModel), simpleProviderStrategy },
                    {typeof (LanternBlockModel), simpleProviderStrategy },
                    {typeof (IvyBlockModel), simpleProviderStrategy }
                });
        }
        private void initCellPosModelStrategy(SimpleJsonGridObjectModelProviderStrategy cellPositionModelStrategy)
        {
        }
        /// <summary>
        /// In-game resources go through a reflection-based strategy instead of the grid-object one;
        /// the three resource types share one instance.
        /// </summary>
        private void initInGameResourceModelStrategy(ModelJsonStrategyDelegate inGameResourceModelStrategy)
        {
            ReflectionJsonModelProviderStrategy strategy = new ReflectionJsonModelProviderStrategy();

            inGameResourceModelStrategy.Init("type", EditorMaps.InGameResourceModelTypes, new Dictionary<Type, AbstractModelProviderStrategy>()
                {
                    { typeof(StepsInGameResourceModel), strategy },
                    { typeof(TimesInGameResourceModel), strategy },
                    { typeof(TntInGameResourceModel), strategy }
                });
        }
        private void initWinConditionModelStrategy(ModelJsonStrategyDelegate winConditionModelStrategy)
        {
            // Win conditions use WinConditionJsonModelProviderStrategy, held through its
            // ReflectionJsonModelProviderStrategy base type and shared by all five listed
            // condition types.
            ReflectionJsonModelProviderStrategy strategy = new WinConditionJsonModelProviderStrategy();

            winConditionModelStrategy.Init("type", EditorMaps.WinConditionModelTypes, new Dictionary<Type, AbstractModelProviderStrategy>()
                {
                    { typeof(ScoreWinConditionModel), strategy },
                    { typeof(BlockWinConditionModel), strategy },
                    { typeof(CellWinConditionModel), strategy },
                    { typeof(TunnelWinConditionModel), strategy },
                    { typeof (MakeCellWinConditionModel), strategy }
                });
        }
        private void initBlockGenerationRuleModelStrategy(ReflectionJsonModelProviderStrategy blockGenerationRuleModelStrategy)
        {
        }
        #endregion
    }
}
