/*
 * Turns the level editor scene into one InGameModel. Build reads the editor grid, the settings
 * component and the target, hint, event, tunnel, bear and multi-grid editors, and fills in the
 * model's grid, block and cell banks, resources, win conditions, generators and extra data. Each
 * distinct template model is cloned once into a builder dictionary and numbered from a counter
 * that starts at 1000. Grid stacks, rules and conditions then refer to those numbers rather than
 * to the models. The steps share these dictionaries, plus sets of used colours, collected targets
 * and composite anchor positions, so their order matters: later steps read what earlier ones
 * recorded. The inspector fields at the end supply the template providers that the private
 * properties turn into models.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.modules.Toast;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    /// <summary>
    /// A MonoBehaviour so the scene can wire template providers and editor components through the
    /// inspector. Build is its only public member, and all other state is rebuilt inside each Build
    /// call.
    /// </summary>
    public class InGameModelBuilder : MonoBehaviour
    {

        /// <summary>
        /// Bank of block models under construction. Key and value are the same clone. A lookup
        /// keyed by a template or by a scene instance finds the numbered clone only when BlockModel
        /// equality treats the two as equal.
        /// </summary>
        private Dictionary<BlockModel, BlockModel> blockModelBankBuilder;
        /// <summary>
        /// The same scheme for cell models. Its values become inGame.CellBank at the end of Build.
        /// </summary>
        private Dictionary<CellModel, CellModel> cellModelBankBuilder;
        /// <summary>
        /// Bank clones of the seven base colours. AddBlock adds to it whenever one of them enters
        /// the bank. In pirate-cats mode it decides which per-colour specials RefillBlockBank adds,
        /// and TuneBlocks hands its ids to every colour shuffle block.
        /// </summary>
        private HashSet<BlockModel> UsedColors;
        private HashSet<BlockModel> UsedTnts;
        /// <summary>
        /// Target blocks found in the duckables list. RefillCellBank creates one catch cell per
        /// entry.
        /// </summary>
        private HashSet<BlockModel> UsedDuckable;
        /// <summary>
        /// Target blocks found in the labels list. AddGenerators gives each one a layer-2
        /// generation rule while its target is still short on the grid.
        /// </summary>
        private HashSet<BlockModel> UsedLabels;
        /// <summary>
        /// Maps each collected target block to the block win condition that counts it.
        /// AddGenerators uses the condition's TargetBlocks and TargetBlockCount for the shortfall
        /// check, and its id as the stop condition of label rules.
        /// </summary>
        private Dictionary<BlockModel, BlockWinConditionModel> UsedCollectable;

        /// <summary>
        /// Positions holding the left-top piece of a 2x2 composite, recorded by FillGrid. For each
        /// entry, RefillBlockBank builds one composition block anchored there.
        /// </summary>
        private HashSet<CellPositionModel> CellPositionsWithOctopus;
        private HashSet<CellPositionModel> CellPositionsWithPirate;
        private HashSet<CellPositionModel> CellPositionsWithGhost;
        private HashSet<CellPositionModel> CellPositionsWithBasket;

        /// <summary>
        /// Positions holding an arising generator cell. In pirate-cats mode a single entry is
        /// enough for RefillBlockBank to add the arising block of each used colour except black.
        /// </summary>
        private HashSet<CellPositionModel> CellPositionsWithArisingGenerators;

        private HashSet<CellPositionModel> CellPositionWithSurprise;

        // Assigned with zero value, used on config parsing - must be greater than 0
        private int blockModelId;
        /// <summary>
        /// A separate counter for the cell bank, also reset to 1000 by Build. Block ids and cell
        /// ids therefore share a range and are told apart only by which bank they belong to.
        /// </summary>
        private int cellModelId;


        /** Dependings **/
        [Header("Dependings")] [SerializeField] private EditorGrid grid;
        /// <summary>
        /// Source of most scalar level settings, spawn and catch positions, queues, and the
        /// generation settings used by RefillBlockBank and AddGenerators.
        /// </summary>
        [SerializeField] private InGameSettings inGameSettings;
        [SerializeField] private TargetSelector targetSelector;
        [SerializeField] private HintSelector hintSelector;
        [SerializeField] private EventSelector eventSelector;
        [SerializeField] private TunnelEditor tunnelEditor;
        [SerializeField] private BearsEditor bearsEditor;
        /// <summary>
        /// Only its TransitionThreshold is read; it becomes SectorTransitionThreshold.
        /// </summary>
        [SerializeField] private MultiGridEditor multiGridEditor;

        /// <summary>
        /// Each template property asks its inspector-assigned provider for the model on every
        /// access. The result serves as a template for AddBlock or AddCell and as the key for
        /// equality checks against the banks.
        /// </summary>
        private BlockModel HorizontalStrip { get { return (BlockModel) horizontalStrip.GetModel(typeof(BlockModel)); } }
        private BlockModel VerticalStrip { get { return (BlockModel) verticalStrip.GetModel(typeof(BlockModel)); } }
        private BlockModel Cross { get { return (BlockModel) cross.GetModel(typeof(BlockModel)); } }
        private BlockModel Multicolor { get { return (BlockModel) multicolor.GetModel(typeof(BlockModel)); } }
        private BlockModel Lightning { get { return (BlockModel) lightning.GetModel(typeof(BlockModel)); } }
        private BlockModel Tornado { get { return (BlockModel) tornado.GetModel(typeof(BlockModel)); } }
        private BlockModel Drib { get { return (BlockModel) drib.GetModel(typeof(BlockModel)); } }
        private BlockModel Backet { get { return (BlockModel) backet.GetModel(typeof(BlockModel)); } }
        private BlockModel Web { get { return (BlockModel) web.GetModel(typeof(BlockModel)); } }
        private BlockModel WebEmitter { get { return (BlockModel) webEmitter.GetModel(typeof(BlockModel)); } }
        private BlockModel Plague { get { return (BlockModel) plague.GetModel(typeof(BlockModel)); } }
        private BlockModel Plague2 { get { return (BlockModel) plague2.GetModel(typeof(BlockModel)); } }
        private BlockModel PlagueEmitter { get { return (BlockModel) plagueEmitter.GetModel(typeof(BlockModel)); } }
        private BlockModel Snowman1 { get { return (BlockModel) snowman1.GetModel(typeof(BlockModel)); } }
        private BlockModel Snowman2 { get { return (BlockModel) snowman2.GetModel(typeof(BlockModel)); } }
        private CellModel Ice1 { get { return (CellModel) ice1.GetModel(typeof(CellModel)); } }
        private CellModel Ice2 { get { return (CellModel) ice2.GetModel(typeof(CellModel)); } }
        private CellModel PlagueGenerator { get { return (CellModel) plagueGenerator.GetModel(typeof(CellModel)); } }
        private BlockModel Red { get { return (BlockModel) red.GetModel(typeof(BlockModel)); } }
        private BlockModel Green { get { return (BlockModel) green.GetModel(typeof(BlockModel)); } }
        private BlockModel Yellow { get { return (BlockModel) yellow.GetModel(typeof(BlockModel)); } }
        private BlockModel Blue { get { return (BlockModel) blue.GetModel(typeof(BlockModel)); } }
        private BlockModel Cayn { get { return (BlockModel) cayn.GetModel(typeof(BlockModel)); } }
        private BlockModel Purple { get { return (BlockModel) purple.GetModel(typeof(BlockModel)); } }
        private BlockModel Black { get { return (BlockModel) black.GetModel(typeof(BlockModel)); } }
        private BlockModel Pumpkin { get { return (BlockModel) pumpkin.GetModel(typeof(BlockModel)); } }
        private BlockModel RedTnt { get { return (BlockModel) redTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenTnt { get { return (BlockModel) greenTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowTnt { get { return (BlockModel) yellowTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueTnt { get { return (BlockModel) blueTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel CaynTnt { get { return (BlockModel) caynTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleTnt { get { return (BlockModel) purpleTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel BlackTnt { get { return (BlockModel) blackTnt.GetModel(typeof(BlockModel)); } }
        private BlockModel Crab1 { get { return (BlockModel) crab1.GetModel(typeof(BlockModel)); } }
        private BlockModel Crab2 { get { return (BlockModel) crab2.GetModel(typeof(BlockModel)); } }
        private BlockModel Cave1 { get { return (BlockModel) cave1.GetModel(typeof(BlockModel)); } }
        private BlockModel Cave2 { get { return (BlockModel) cave2.GetModel(typeof(BlockModel)); } }
        private CellModel CatchCell { get { return (CellModel) catchCell.GetModel(typeof(CellModel)); } }

        /// <summary>
        /// Builds a new set from the duckables providers on each access. FillWinConditions reads it
        /// once for each target block that is not a label.
        /// </summary>
        private HashSet<BlockModel> Duckables { get
        {
            return new HashSet<BlockModel>(duckables.Select(pr => (BlockModel)pr.GetModel(typeof(BlockModel))));
        } }
        
        /// <summary>
        /// The same as Duckables, for the labels list. FillWinConditions checks labels first, so a
        /// block in both lists counts only as a label.
        /// </summary>
        private HashSet<BlockModel> Labels {get{
            return new HashSet<BlockModel>(labels.Select(pr => (BlockModel)pr.GetModel(typeof(BlockModel))));
        }}
        /// <summary>
        /// Template cloned once per generator position by AddGenerators, with that position's rules
        /// and sectors set on the clone.
        /// </summary>
        private CellModel Generator { get { return (CellModel) generator.GetModel(typeof(CellModel)); } }

        // Octopus
        private BlockModel OctopusMain { get { return (BlockModel) octopusMain.GetModel(typeof(BlockModel)); } }
        /// <summary>
        /// Only the four corner pieces are placed on the grid. The Main model is the template that
        /// AddCompositeBlock clones into the composition block joining the corners.
        /// </summary>
        private BlockModel OctopusLeftTop { get { return (BlockModel) octopusLeftTop.GetModel(typeof(BlockModel)); } }
        private BlockModel OctopusRightTop { get { return (BlockModel) octopusRightTop.GetModel(typeof(BlockModel)); } }
        private BlockModel OctopusLeftBottom { get { return (BlockModel) octopusLeftBottom.GetModel(typeof(BlockModel)); } }
        private BlockModel OctopusRightBottom { get { return (BlockModel) octopusRightBottom.GetModel(typeof(BlockModel)); } }

        // Basket
        private BlockModel BasketMain { get { return (BlockModel) basketMain.GetModel(typeof(BlockModel)); } }
        private BlockModel BasketLeftTop { get { return (BlockModel) basketLeftTop.GetModel(typeof(BlockModel)); } }
        private BlockModel BasketRightTop { get { return (BlockModel) basketRightTop.GetModel(typeof(BlockModel)); } }
        private BlockModel BasketLeftBottom { get { return (BlockModel) basketLeftBottom.GetModel(typeof(BlockModel)); } }
        private BlockModel BasketRightBottom { get { return (BlockModel) basketRightBottom.GetModel(typeof(BlockModel)); } }

        // Pirate
        private BlockModel PirateMain { get { return (BlockModel) pirateMain.GetModel(typeof(BlockModel)); } }
        private BlockModel PirateLeftTop { get { return (BlockModel) pirateLeftTop.GetModel(typeof(BlockModel)); } }
        private BlockModel PirateRightTop { get { return (BlockModel) pirateRightTop.GetModel(typeof(BlockModel)); } }
        private BlockModel PirateLeftBottom { get { return (BlockModel) pirateLeftBottom.GetModel(typeof(BlockModel)); } }
        private BlockModel PirateRightBottom { get { return (BlockModel) pirateRightBottom.GetModel(typeof(BlockModel)); } }

        // Ghost
        private BlockModel GhostMain { get { return (BlockModel) ghostMain.GetModel(typeof(BlockModel)); } }
        private BlockModel GhostLeftTop { get { return (BlockModel) ghostLeftTop.GetModel(typeof(BlockModel)); } }
        private BlockModel GhostRightTop { get { return (BlockModel) ghostRightTop.GetModel(typeof(BlockModel)); } }
        private BlockModel GhostLeftBottom { get { return (BlockModel) ghostLeftBottom.GetModel(typeof(BlockModel)); } }
        private BlockModel GhostRightBottom { get { return (BlockModel) ghostRightBottom.GetModel(typeof(BlockModel)); } }

        // Crab
        private BlockModel RedCrab { get { return (BlockModel) redCrab.GetModel(typeof(BlockModel)); } }
        /// <summary>
        /// Colour crabs enter the bank only through events whose type string matches exactly, and
        /// only when the current game is neither ANY nor LOCAL.
        /// </summary>
        private BlockModel GreenCrab { get { return (BlockModel) greenCrab.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowCrab { get { return (BlockModel) yellowCrab.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueCrab { get { return (BlockModel) blueCrab.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanCrab { get { return (BlockModel) cyanCrab.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleCrab { get { return (BlockModel) purpleCrab.GetModel(typeof(BlockModel)); } }


        /// <summary>
        /// Line, bomb and helper specials for each colour. RefillBlockBank adds them only in
        /// pirate-cats mode, and only for colours already in UsedColors.
        /// </summary>
        private BlockModel RedHline { get { return (BlockModel)redHline.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenHline { get { return (BlockModel)greenHline.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowHline { get { return (BlockModel)yellowHline.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueHline { get { return (BlockModel)blueHline.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanHline { get { return (BlockModel)cyanHline.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleHline { get { return (BlockModel)purpleHline.GetModel(typeof(BlockModel)); } }
        private BlockModel BlackHline { get { return (BlockModel)blackHline.GetModel(typeof(BlockModel)); } }

        private BlockModel RedVline { get { return (BlockModel)redVline.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenVline { get { return (BlockModel)greenVline.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowVline { get { return (BlockModel)yellowVline.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueVline { get { return (BlockModel)blueVline.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanVline { get { return (BlockModel)cyanVline.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleVline { get { return (BlockModel)purpleVline.GetModel(typeof(BlockModel)); } }
        private BlockModel BlackVline { get { return (BlockModel)blackVline.GetModel(typeof(BlockModel)); } }

        private BlockModel RedBomb { get { return (BlockModel)redBomb.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenBomb { get { return (BlockModel)greenBomb.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowBomb { get { return (BlockModel)yellowBomb.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueBomb { get { return (BlockModel)blueBomb.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanBomb { get { return (BlockModel)cyanBomb.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleBomb { get { return (BlockModel)purpleBomb.GetModel(typeof(BlockModel)); } }
        private BlockModel BlackBomb { get { return (BlockModel)blackBomb.GetModel(typeof(BlockModel)); } }

        private BlockModel RedHelper { get { return (BlockModel)redHelper.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenHelper { get { return (BlockModel)greenHelper.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowHelper { get { return (BlockModel)yellowHelper.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueHelper { get { return (BlockModel)blueHelper.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanHelper { get { return (BlockModel)cyanHelper.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleHelper { get { return (BlockModel)purpleHelper.GetModel(typeof(BlockModel)); } }
        private BlockModel BlackHelper { get { return (BlockModel)blackHelper.GetModel(typeof(BlockModel)); } }

        /// <summary>
        /// Added only through butterfly events, and only when the current game is ANY or LOCAL.
        /// </summary>
        private BlockModel RedButterfly { get { return (BlockModel)redButterfly.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenButterfly { get { return (BlockModel)greenButterfly.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowButterfly { get { return (BlockModel)yellowButterfly.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueButterfly { get { return (BlockModel)blueButterfly.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanButterfly { get { return (BlockModel)cyanButterfly.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleButterfly { get { return (BlockModel)purpleButterfly.GetModel(typeof(BlockModel)); } }

        /// <summary>
        /// Arising blocks are added per used colour in pirate-cats mode when the grid has at least
        /// one arising generator cell. There is no black variant.
        /// </summary>
        private BlockModel RedArising { get { return (BlockModel)redArising.GetModel(typeof(BlockModel)); } }
        private BlockModel GreenArising { get { return (BlockModel)greenArising.GetModel(typeof(BlockModel)); } }
        private BlockModel YellowArising { get { return (BlockModel)yellowArising.GetModel(typeof(BlockModel)); } }
        private BlockModel BlueArising { get { return (BlockModel)blueArising.GetModel(typeof(BlockModel)); } }
        private BlockModel CyanArising { get { return (BlockModel)cyanArising.GetModel(typeof(BlockModel)); } }
        private BlockModel PurpleArising { get { return (BlockModel)purpleArising.GetModel(typeof(BlockModel)); } }
        /// <summary>
        /// Added unconditionally in pirate-cats mode.
        /// </summary>
        private BlockModel CatsOctopus { get { return (BlockModel)catsOctopus.GetModel(typeof(BlockModel)); } }

        /// <summary>
        /// Read only by AddRising, for MaxOnGrid and the interval variants.
        /// </summary>
        [SerializeField] CrabsSettings crabSettings;

        /// <summary>
        /// The lower-case properties wrap the upper-case inspector fields. RefillBlockBank and
        /// RefillCellBank each add one half of the ivy pair when the other half is already present.
        /// </summary>
        private BlockModel ivyBlock { get { return (BlockModel)IvyBlock.GetModel(typeof(BlockModel)); } }
        private CellModel ivyCell { get { return (CellModel)IvyCell.GetModel(typeof(CellModel)); } }

        /// <summary>
        /// Builds and returns a fresh InGameModel from the current editor state. It resets all
        /// builder state, runs the steps in a fixed order, converts the banks to lists, and clears
        /// most of the builder fields. The private helpers therefore work only while Build is
        /// running.
        /// </summary>
        public InGameModel Build()
        {
            // Looked up on every call, because the pirate-cats flag and the current game type can
            // differ between builds.
            gem = (EditorGEManager) ComponentProvider.GetProviderComponent(typeof(EditorGEManager));
            isPirateCats = gem.apiSettings.IsPirateCats();
            
            // New collections each time, so nothing from a previous build leaks into this one.
            blockModelBankBuilder = new Dictionary<BlockModel, BlockModel>();
            cellModelBankBuilder = new Dictionary<CellModel, CellModel>();
            UsedColors = new HashSet<BlockModel>();
            UsedTnts = new HashSet<BlockModel>();
            UsedDuckable = new HashSet<BlockModel>();
            UsedLabels = new HashSet<BlockModel>();
            UsedCollectable = new Dictionary<BlockModel, BlockWinConditionModel>();

            CellPositionsWithOctopus = new HashSet<CellPositionModel>();
            CellPositionsWithPirate = new HashSet<CellPositionModel>();
            CellPositionsWithGhost = new HashSet<CellPositionModel>();
            CellPositionsWithBasket = new HashSet<CellPositionModel>();

            CellPositionsWithArisingGenerators = new HashSet<CellPositionModel>();

            // The first block cloned gets id 1000, the next 1001, and so on. Cell ids are numbered
            // independently from the same starting value.
            blockModelId = 1000;
            cellModelId = 1000;

            // Copies grid size and scalar settings into the new model. The grid itself, the banks
            // and all lists are filled by the steps below.
            InGameModel inGame = new InGameModel
                                 {
                                     ApiVersion = "2.0",
                                     
                                     GridHeight = grid.Height, GridWidth = grid.Width, 
                                     DifficultLevel = inGameSettings.DifficultLevel,

                                     // Amulet
                                     AccumulatableBoostAmount = inGameSettings.AmuletAmount,

                                     // Adaptive
                                     IsAdaptivityEnabled = inGameSettings.IsAdaptivityEnabled,

                                     _NightModeOn = inGameSettings.IsNight,

                                     WindAnimation = inGameSettings.WindAnimation,

                                     DisableFlyThroughHoles = inGameSettings.DisableFlyThroughHoles,

                                     SectorTransitionThreshold = multiGridEditor.TransitionThreshold
                                 };

            // FillGrid must run first, because it creates the positions and records colours and
            // composite anchors. AddEvents must precede RefillBlockBank, which reads
            // inGame.Events. FillWinConditions must precede RefillCellBank and AddGenerators,
            // which read the duckable, label and collected sets it fills. The resource, cell bank
            // and tuning steps all depend on the block bank being complete.
            FillGrid(inGame);
            AddEvents(inGame);
            RefillBlockBank(inGame);
            FillInGameResources(inGame);
            FillWinConditions(inGame);
            RefillCellBank(inGame);
            TuneBlocks(inGame);
            TuneCells(inGame);
            AddGenerators(inGame);
            AddHints(inGame);
            AddTunnel(inGame);
            AddRising(inGame);
            AddBearAreas(inGame);
            AddConveyers(inGame);
            AddSpawnCells(inGame);
            //ADDING QUEUES
            inGame.Queues = inGameSettings.queues;

            // The dictionaries are only needed for de-duplication while building. The model stores
            // the bank values as plain lists.
            inGame.BlockBank = new List<BlockModel>(blockModelBankBuilder.Values);
            inGame.CellBank = new List<CellModel>(cellModelBankBuilder.Values);

            // Cleared so the per-build collections are not held between builds. A second Build
            // recreates them.
            blockModelBankBuilder = null;
            cellModelBankBuilder = null;
            UsedColors = null;
            UsedTnts = null;
            UsedDuckable = null;
            UsedLabels = null;
            UsedCollectable = null;

            CellPositionsWithOctopus = null;
            CellPositionsWithPirate = null;
            CellPositionsWithGhost = null;
            CellPositionsWithBasket = null;

            return inGame;
        }

        /// <summary>
        /// Copies each configured spawn position's column and row into a new model list, replacing
        /// any existing list.
        /// </summary>
        private void AddSpawnCells(InGameModel inGame)
        {
            inGame.SpawnCellPositions = new List<SpawnCellPositionModel>();
            foreach (var spawnCell in inGameSettings.SpawnCellPositions)
            {
                inGame.SpawnCellPositions.Add(new SpawnCellPositionModel(spawnCell.Column, spawnCell.Row));
            }
        }

        /// <summary>
        /// Creates one CellPositionModel per grid slot and fills its block and cell stacks with
        /// bank ids. Along the way it adds every placed template to the banks and records composite
        /// anchors and arising generators for later steps.
        /// </summary>
        private void FillGrid(InGameModel inGame)
        {
            inGame.CellPositionModels = new List<CellPositionModel>();
            // Column is the outer loop, so position k in CellPositionModels is column times Height
            // plus row. For example, with Height 3, position (2,1) is at index 7.
            // AddPlagueGenerator's first-match search depends on this order.
            for (int column = 0; column < grid.Width; column++)
            {
                for (int row = 0; row < grid.Height; row++)
                {
                    // GravityDir stays NONE unless a gravity cell is found in this slot below. The
                    // Id comes from the shared coordinate helper on InGameModel.
                    CellPositionModel cellPositionModel = new CellPositionModel
                                                          {
                                                              BlockStack = new List<int>(),
                                                              CellStack = new List<int>(),
                                                              Column = column,
                                                              Row = row,
                                                              Id = InGameModel.getCellPositionModelIdByCoordinates(column, row, grid.Width),
                                                              SectorIDs = new List<int>(grid[column, row].SectorIDs),
                                                              GravityDir = (int)GravityDirection.NONE
                                                          };
                    CellPositionLayout cellGridPos = grid[column, row];
                    // Ascending by Layer, so stacks list lower layers first. OrderBy is stable, so
                    // layouts on the same layer keep their original order.
                    IOrderedEnumerable<ElementLayout> orderedLayouts = cellGridPos.ElementLayouts.OrderBy(
                        el => el.Layer);
                    foreach (ElementLayout elementLayout in orderedLayouts)
                    {
                        MonoBehavioursModelProvider currentModelProvider =
                            elementLayout.GetComponent<MonoBehavioursModelProvider>();
                        // Layouts without a model provider add nothing to this position.
                        if (currentModelProvider == null)
                        {
                            continue;
                        }

                        // A model that is not a BlockModel is handled in the cell branch.
                        BaseModel currentModel = (BaseModel) currentModelProvider.GetModel(typeof(BaseModel));
                        BlockModel blockModel = currentModel as BlockModel;
                        CellModel cellModel = currentModel as CellModel;
                        if (blockModel != null)
                        {
                            // A surprise block can spawn other blocks, which must be in the bank
                            // too. TuneBlocks later finds them by view to fill in spawningBlocks.
                            var sup = blockModel as SupriseBlockModel;
                            if (sup != null)
                            {
                                foreach (var s in sup.views)
                                {
                                    // Each view name is turned into a block model through the
                                    // scene's brush selector.
                                    BrushSelector bs = (BrushSelector)SceneComponentProvider.GetComponent(typeof(BrushSelector));
                                    
                                    Brush b = bs.GetBrush(null, s, null);

                                    var m = b.GetModel() as BlockModel;
                                    AddBlock(m);
                                }

                            }
                            // Only the first occurrence of a template is cloned. Every later
                            // occurrence reuses the same bank entry and id.
                            if (!blockModelBankBuilder.ContainsKey(blockModel))
                            {
                                AddBlock(blockModel);
                            }

                            // The stack stores the bank clone's id, not the scene model. For
                            // example, the third distinct block placed gets 1002 on every position
                            // where it appears.
                            cellPositionModel.BlockStack.Add(blockModelBankBuilder[blockModel].Id);

                            // Only the left-top piece marks an anchor, so each 2x2 composite is
                            // recorded once, at that position.
                            if (blockModel.Equals(OctopusLeftTop))
                            {
                                CellPositionsWithOctopus.Add(cellPositionModel);
                            }
                            else if (blockModel.Equals(PirateLeftTop))
                            {
                                CellPositionsWithPirate.Add(cellPositionModel);
                            }
                            else if (blockModel.Equals(GhostLeftTop))
                            {
                                CellPositionsWithGhost.Add(cellPositionModel);
                            }
                            else if (blockModel.Equals(BasketLeftTop))
                            {
                                CellPositionsWithBasket.Add(cellPositionModel);
                            }
                        }
                        else
                        {
                            // Arising generators are recorded but still go into the bank and onto
                            // the stack like any other cell.
                            if (cellModel is ArisingBlockGeneratorCellModel)
                            {
                                CellPositionsWithArisingGenerators.Add(cellPositionModel);
                            }
                            // Gravity cells are not stored as cells. They only set the position's
                            // GravityDir, and the continue skips the bank and the stack.
                            if (cellModel is GravityCellModel)
                            {
                                cellPositionModel.GravityDir = (int) (cellModel as GravityCellModel).gravitydir;
                                continue;
                            }else
                            if (!cellModelBankBuilder.ContainsKey(cellModel))
                            {
                                AddCell(cellModel);
                            }

                            // Any other cell goes onto the cell stack by bank id, in layer order.
                            cellPositionModel.CellStack.Add(cellModelBankBuilder[cellModel].Id);
                        }
                    }

                    // Positions are added even when both stacks are empty. Later steps treat an
                    // empty CellStack as a slot where nothing may be placed.
                    inGame.CellPositionModels.Add(cellPositionModel);
                }
            }
        }

        /// <summary>
        /// Adds one move-based or time-based resource with id 1000. When the block bank already
        /// holds a TNT block, it also adds a TNT resource with id 1001.
        /// </summary>
        private void FillInGameResources(InGameModel inGame)
        {
            inGame.GameResourceModels = new List<InGameResourceModel>();

            // ResourceAmount means a step count or a time value depending on IsMoves. Only one of
            // the two resource models is ever added.
            if (inGameSettings.IsMoves)
            {
                inGame.GameResourceModels.Add(new StepsInGameResourceModel()
                                              {
                                                  Id = 1000,
                                                  StepCount = inGameSettings.ResourceAmount,
                                                  Type = EditorMaps.InGameResourceModelTypesInverted[typeof(StepsInGameResourceModel)]
                                              });
            }
            else
            {
                inGame.GameResourceModels.Add(new TimesInGameResourceModel()
                {
                    Id = 1000,
                    Times = inGameSettings.ResourceAmount,
                    Type = EditorMaps.InGameResourceModelTypesInverted[typeof(TimesInGameResourceModel)]
                });
            }

            // Checks the bank as filled by FillGrid and RefillBlockBank. Its StepCount uses the
            // same TntMoves value that TuneBlocks writes into each TNT block.
            if (blockModelBankBuilder.Keys.OfType<TntBlockModel>().Count() > 0)
            {
                inGame.GameResourceModels.Add(new TntInGameResourceModel
                                              {
                                                  Id = 1001,
                                                  StepCount = inGameSettings.TntMoves,
                                                  Type = EditorMaps.InGameResourceModelTypesInverted[typeof(TntInGameResourceModel)]
                                              });
            }
        }

        /// <summary>
        /// Creates three optional score conditions and then one required condition per editor
        /// target. A valid tunnel target adds one more at the end. Target blocks and cells are also
        /// pulled into the banks here.
        /// </summary>
        private void FillWinConditions(InGameModel inGame)
        {
            // Score progress tables have 20 entries: every max is 1 and every min is 0.
            const int MAX_SCORE_TABLE_RANGE = 20;
            int id = 1000;

            
            // All three score conditions share these two array instances, so a change through one
            // condition shows in the others.
            float[] maxTargetProgress = new float[MAX_SCORE_TABLE_RANGE];
            float[] minTargetProgress = new float[MAX_SCORE_TABLE_RANGE];
            for (int i = 0; i < MAX_SCORE_TABLE_RANGE; i++)
            {
                maxTargetProgress[i] = 1f;
                minTargetProgress[i] = 0f;
            }

            // The score conditions take ids 1000, 1001 and 1002. Target conditions continue from
            // 1003. For example, two targets get 1003 and 1004, and a tunnel condition after them
            // gets 1005.
            inGame.WinConditionModels = new List<WinConditionModel>
                                        {
                                            new ScoreWinConditionModel
                                            {
                                                Id = id++,
                                                MaxTargetProgress = maxTargetProgress,
                                                MinTargetProgress = minTargetProgress,
                                                Modifications = new List<int>(),
                                                Required = false,
                                                TargetScore = inGameSettings.ScoreOn1Star,
                                                Type = EditorMaps.WinConditionModelTypesInverted[typeof(ScoreWinConditionModel)]
                                            },
                                            new ScoreWinConditionModel
                                            {
                                                Id = id++,
                                                MaxTargetProgress = maxTargetProgress,
                                                MinTargetProgress = minTargetProgress,
                                                Modifications = new List<int>(),
                                                Required = false,
                                                TargetScore = inGameSettings.ScoreOn2Star,
                                                Type = EditorMaps.WinConditionModelTypesInverted[typeof(ScoreWinConditionModel)]
                                            },
                                            new ScoreWinConditionModel
                                            {
                                                Id = id++,
                                                MaxTargetProgress = maxTargetProgress,
                                                MinTargetProgress = minTargetProgress,
                                                Modifications = new List<int>(),
                                                Required = false,
                                                TargetScore = inGameSettings.ScoreOn3Star,
                                                Type = EditorMaps.WinConditionModelTypesInverted[typeof(ScoreWinConditionModel)]
                                            },
                                        };

            // The catch below covers each target separately. An exception ends that target, and
            // the loop moves on to the next one. Any blocks or cells already added to a bank stay
            // there.
            foreach (Target target in targetSelector.Targets)
            {
                try
                {
                    // The first layout decides whether the whole target is a block target or a
                    // cell target. An empty layout list throws here, and that target is skipped.
                    ElementLayout firstLayout = target.ElementLayouts[0];
                    MonoBehavioursModelProvider provider = firstLayout.GetComponent<MonoBehavioursModelProvider>();
                    
                    BaseModel model = (BaseModel) provider.GetModel(typeof(BaseModel));
                    BlockModel blockModel = model as BlockModel;
                    CellModel cellModel = model as CellModel;

                    if (blockModel != null) //Block win condition
                    {
                        List<int> targetBlocks = new List<int>();
                        List<BlockModel> blocks = new List<BlockModel>();

                        foreach (ElementLayout elementLayout in target.ElementLayouts)
                        {
                            MonoBehavioursModelProvider currentProvider = elementLayout.GetComponent<MonoBehavioursModelProvider>();
                            BlockModel currentModel = (BaseModel) currentProvider.GetModel(typeof(BaseModel)) as BlockModel;

                            // Mixing blocks and cells in one target throws here. No condition is
                            // added, because the condition is created only after this loop.
                            if (currentModel == null)
                            {
                                throw new System.Exception("Incorrect target - only block target can be combined");
                            }

                            // A target block need not be on the grid. Naming it as a target is
                            // enough to add it to the bank.
                            if (!blockModelBankBuilder.ContainsKey(currentModel))
                            {
                                AddBlock(currentModel);
                            }

                            // The template is replaced with the bank clone, so the ids and the
                            // later set entries all refer to bank models.
                            currentModel = blockModelBankBuilder[currentModel];

                            targetBlocks.Add(currentModel.Id);
                            blocks.Add(currentModel);
                        }

                        // TargetBlock keeps the first id for single-block readers, and
                        // TargetBlocks holds them all. The condition consumes an id only once it
                        // is actually built.
                        BlockWinConditionModel blockWinConditionModel = new BlockWinConditionModel
                                            {
                                                Id = id++,
                                                MaxTargetProgress = target.MaxTargetProgress,
                                                MinTargetProgress = target.MinTargetProgress,
                                                Modifications = new List<int>(),
                                                Required = true,
                                                TargetBlock = targetBlocks[0],
                                                TargetBlocks = targetBlocks,
                                                TargetBlockCount = target.Amount,
                                                Type = EditorMaps.WinConditionModelTypesInverted[typeof(BlockWinConditionModel)]
                                            };
                        inGame.WinConditionModels.Add(blockWinConditionModel);

                        // A block that is neither a label nor a duckable is still recorded in
                        // UsedCollectable.
                        foreach (BlockModel currentModel in blocks)
                        {
                            if (Labels.Contains(currentModel))
                            {
                                UsedLabels.Add(currentModel);
                            }
                            else if (Duckables.Contains(currentModel))
                            {
                                UsedDuckable.Add(currentModel);
                            }

                            // Dictionary.Add throws if this block is already in UsedCollectable.
                            UsedCollectable.Add(currentModel, blockWinConditionModel);
                        }
                    }
                    else if (cellModel != null)
                    {
                        // Mirrors the block branch for cells: bank lookup or add, then collect the
                        // ids.
                        List<int> targetCells = new List<int>();
                        List<CellModel> cells = new List<CellModel>();

                        foreach (ElementLayout elementLayout in target.ElementLayouts)
                        {
                            MonoBehavioursModelProvider currentProvider = elementLayout.GetComponent<MonoBehavioursModelProvider>();
                            CellModel currentModel = (BaseModel) currentProvider.GetModel(typeof(BaseModel)) as CellModel;

                            if (currentModel == null)
                            {
                                throw new System.Exception("Incorrect target - only cell target can be combined");
                            }

                            if (!cellModelBankBuilder.ContainsKey(currentModel))
                            {
                                AddCell(currentModel);
                            }

                            currentModel = cellModelBankBuilder[currentModel];

                            targetCells.Add(currentModel.Id);
                            cells.Add(currentModel);
                        }


                        //Hack for winconditionbuilder bug
                        if (!(cellModel is CarpetCellModel))
                        { 
                            inGame.WinConditionModels.Add(new CellWinConditionModel
                                                      {
                                                          Id = id++,

                                                          MaxTargetProgress = target.MaxTargetProgress,
                                                          MinTargetProgress = target.MinTargetProgress,
                                                          Modifications = new List<int>(),
                                                          Required = true,

                                                          TargetCell = targetCells[0],
                                                          TargetCells = targetCells,
                                                          TargetCellCount = target.Amount,

                                                          Type = EditorMaps.WinConditionModelTypesInverted[typeof(CellWinConditionModel)]
                                                      });    
                        }else{
                            inGame.WinConditionModels.Add(new MakeCellWinConditionModel
                                                      {
                                                          Id = id++,

                                                          MaxTargetProgress = target.MaxTargetProgress,
                                                          MinTargetProgress = target.MinTargetProgress,
                                                          Modifications = new List<int>(),
                                                          Required = true,

                                                          TargetCell = targetCells[0],
                                                          TargetCells = targetCells,
                                                          TargetCellCount = target.Amount,

                                                          Type = EditorMaps.WinConditionModelTypesInverted[typeof(MakeCellWinConditionModel)]
                                                      });
                        }
                        
                    }
                }
                catch (System.Exception)
                {
                    Debug.Log("dd");
                }
            }
            
            // A tunnel condition needs both the tunnel target flag and a tunnel that exists and
            // reports IsValid. Otherwise an error is logged and shown in a toast, and no condition
            // is added.
            if(tunnelEditor.TunnelTarget)
            {
                if(tunnelEditor.Tunnel != null && tunnelEditor.Tunnel.IsValid == true)
                {
                    inGame.WinConditionModels.Add(new TunnelWinConditionModel
                    {
                        Id = id++,

                        Modifications = new List<int>(),
                        Required = true,

                        Type = EditorMaps.WinConditionModelTypesInverted[typeof(TunnelWinConditionModel)]
                    });   
                }
                else
                {
                    Debug.LogError("Tunnel doesnt exist or not defined, tunnel target has not been added");
                    Toast.Log("Tunnel doesnt exist or not defined, tunnel target has not been added", Toast.LogLevel.Error, 4f);
                }
                
            }
        }

        /** 
         *  !!! Diff from Ed3 -> not hash gens
         */
        private void RefillBlockBank(InGameModel inGame)
        {
            // Completes the block bank after FillGrid: generated views, per-colour specials or
            // basic specials, composite blocks, blocks that other blocks depend on, and event
            // blocks.
            BrushSelector BRSelector = (BrushSelector)SceneComponentProvider.GetComponent(typeof(BrushSelector));
            // Every view that the generation settings can produce must be in the bank, because
            // AddGenerators resolves views through GetBlockByView. Views with no brush, or whose
            // brush holds no block model, are skipped.
            List<string> genViews = this.inGameSettings.genSettings.GeneratedViews;
            foreach (var view in genViews)
            {
                Brush brush = BRSelector.GetBrush(null, view, null);
                if (brush != null)
                {
                    BlockModel bModel = brush.GetModel() as BlockModel;
                    if(bModel != null && !blockModelBankBuilder.ContainsKey(bModel))
                    {
                        AddBlock(bModel);    
                    }
                }
            }
            // UsedColors already holds colours added by FillGrid and by the generated views above.
            // Only those colours get their line, bomb and helper blocks.
            if (isPirateCats)
            {
                if (UsedColors.Contains(Red))
                {
                    AddBlock(RedHline);
                    AddBlock(RedVline);
                    AddBlock(RedBomb);
                    AddBlock(RedHelper);
                    // Uses the arising generator positions recorded by FillGrid. With no such
                    // cell, no arising blocks are added for any colour.
                    if (CellPositionsWithArisingGenerators.Count > 0)
                    {
                        AddBlock(RedArising);
                    }
                }

                if (UsedColors.Contains(Green))
                {
                    AddBlock(GreenHline);
                    AddBlock(GreenVline);
                    AddBlock(GreenBomb);
                    AddBlock(GreenHelper);
                    if (CellPositionsWithArisingGenerators.Count > 0)
                    {
                        AddBlock(GreenArising);
                    }
                }

                if (UsedColors.Contains(Blue))
                {
                    AddBlock(BlueHline);
                    AddBlock(BlueVline);
                    AddBlock(BlueBomb);
                    AddBlock(BlueHelper);
                    if (CellPositionsWithArisingGenerators.Count > 0)
                    {
                        AddBlock(BlueArising);
                    }
                }
                
                if (UsedColors.Contains(Yellow))
                {
                    AddBlock(YellowHline);
                    AddBlock(YellowVline);
                    AddBlock(YellowBomb);
                    AddBlock(YellowHelper);
                    if (CellPositionsWithArisingGenerators.Count > 0)
                    {
                        AddBlock(YellowArising);
                    }
                }

                if (UsedColors.Contains(Purple))
                {
                    AddBlock(PurpleHline);
                    AddBlock(PurpleVline);
                    AddBlock(PurpleBomb);
                    AddBlock(PurpleHelper);
                    if (CellPositionsWithArisingGenerators.Count > 0)
                    {
                        AddBlock(PurpleArising);
                    }
                }

                if (UsedColors.Contains(Cayn))
                {
                    AddBlock(CyanHline);
                    AddBlock(CyanVline);
                    AddBlock(CyanBomb);
                    AddBlock(CyanHelper);
                    if (CellPositionsWithArisingGenerators.Count > 0)
                    {
                        AddBlock(CyanArising);
                    }
                }

                // Black gets no arising block, even when arising generators exist.
                if (UsedColors.Contains(Black))
                {
                    AddBlock(BlackHline);
                    AddBlock(BlackVline);
                    AddBlock(BlackBomb);
                    AddBlock(BlackHelper);
                }
          
                // AddBlock returns the existing clone when the block is already in the bank, so it
                // is never added twice.
                AddBlock(CatsOctopus);
            }
            else

            {
                // Outside pirate-cats mode, only the two strips and the cross are added, whatever
                // the colours.
                if (!blockModelBankBuilder.ContainsKey(HorizontalStrip))
                {
                    AddBlock(HorizontalStrip);
                }

                if (!blockModelBankBuilder.ContainsKey(VerticalStrip))
                {
                    AddBlock(VerticalStrip);
                }

                if (!blockModelBankBuilder.ContainsKey(Cross))
                {
                    AddBlock(Cross);
                }
            }

            // Multicolor is added in both modes.
            if (!blockModelBankBuilder.ContainsKey(Multicolor))
            {
                AddBlock(Multicolor);
            }

            // Octopus
            foreach (CellPositionModel cellPositionModel in CellPositionsWithOctopus)
            {
                // One composition block per recorded anchor. Its corner pieces must already be in
                // the bank, because AddCompositeBlock indexes the bank with them directly.
                AddCompositeBlock(cellPositionModel, OctopusMain, OctopusLeftTop, OctopusRightTop, OctopusLeftBottom,
                                  OctopusRightBottom);
            }
            foreach (CellPositionModel cellPositionModel in CellPositionsWithPirate)
            {
                AddCompositeBlock(cellPositionModel, PirateMain, PirateLeftTop, PirateRightTop, PirateLeftBottom, PirateRightBottom);
            }
            foreach (CellPositionModel cellPositionModel in CellPositionsWithBasket)
            {
                AddCompositeBlock(cellPositionModel, BasketMain, BasketLeftTop, BasketRightTop, BasketLeftBottom, BasketRightBottom);
            }
            foreach (CellPositionModel cellPositionModel in CellPositionsWithGhost)
            {
                AddCompositeBlock(cellPositionModel, GhostMain, GhostLeftTop, GhostRightTop, GhostLeftBottom,
                                  GhostRightBottom);
            }
            // Blocks that create or need other blocks pull those blocks in: Cave1 brings Crab1,
            // Cave2 brings Crab2, Tornado brings Lightning, and Backet brings Drib. Plague comes
            // with PlagueEmitter or Plague2, and Web with WebEmitter.
            if (blockModelBankBuilder.ContainsKey(Cave1) && !blockModelBankBuilder.ContainsKey(Crab1))
            {
                AddBlock(Crab1);
            }

            if (blockModelBankBuilder.ContainsKey(Cave2) && !blockModelBankBuilder.ContainsKey(Crab2))
            {
                AddBlock(Crab2);
            }

            if (blockModelBankBuilder.ContainsKey(Tornado) && !blockModelBankBuilder.ContainsKey(Lightning))
            {
                AddBlock(Lightning);
            }

            if (blockModelBankBuilder.ContainsKey(Backet) && !blockModelBankBuilder.ContainsKey(Drib))
            {
                AddBlock(Drib);
            }

            if (blockModelBankBuilder.ContainsKey(PlagueEmitter) || blockModelBankBuilder.ContainsKey(Plague2))
            {
                if (!blockModelBankBuilder.ContainsKey(Plague))
                {
                    AddBlock(Plague);
                }
            }

            if (blockModelBankBuilder.ContainsKey(WebEmitter))
            {
                if (!blockModelBankBuilder.ContainsKey(Web))
                {
                    AddBlock(Web);   
                }
            }

            // The cell side of the ivy pair was placed by FillGrid, so the ivy block follows it
            // into the block bank.
            if (cellModelBankBuilder.ContainsKey(ivyCell) && !blockModelBankBuilder.ContainsKey(ivyBlock))
            {
                AddBlock(ivyBlock);
            }

            // Add block model to blockModelBank using events mechanism
            if (gem.currentGame == global::Match3Editor.ServerApi.ServerApiSettings.Game.ANY || gem.currentGame == global::Match3Editor.ServerApi.ServerApiSettings.Game.LOCAL)
            {
                // Event types are compared as exact, case-sensitive strings. Unknown types are
                // ignored, and repeated events of one type add the block only once.
                for (int i = 0; i < inGame.Events.Count; i++)
                {
                    switch (inGame.Events[i].Type)
                    {
                        case "redButterfly":
                            {
                                if (!blockModelBankBuilder.ContainsKey(RedButterfly))
                                {
                                    AddBlock(RedButterfly);
                                }
                            }
                            break;

                        case "greenButterfly":
                            {
                                if (!blockModelBankBuilder.ContainsKey(GreenButterfly))
                                {
                                    AddBlock(GreenButterfly);
                                }
                            }
                            break;

                        case "blueButterfly":
                            {
                                if (!blockModelBankBuilder.ContainsKey(BlueButterfly))
                                {
                                    AddBlock(BlueButterfly);
                                }
                            }
                            break;

                        case "yellowButterfly":
                            {
                                if (!blockModelBankBuilder.ContainsKey(YellowButterfly))
                                {
                                    AddBlock(YellowButterfly);
                                }
                            }
                            break;

                        case "cyanButterfly":
                            {
                                if (!blockModelBankBuilder.ContainsKey(CyanButterfly))
                                {
                                    AddBlock(CyanButterfly);
                                }
                            }
                            break;

                        case "purpleButterfly":
                            {
                                if (!blockModelBankBuilder.ContainsKey(PurpleButterfly))
                                {
                                    AddBlock(PurpleButterfly);
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // In every other game, the same event list adds colour crabs instead of
                // butterflies.
                for (int i = 0; i < inGame.Events.Count; i++)
                {

                    switch (inGame.Events[i].Type)
                    {
                        case "redCrab":
                            {
                                if (!blockModelBankBuilder.ContainsKey(RedCrab))
                                {
                                    AddBlock(RedCrab);
                                }
                            }
                            break;

                        case "greenCrab":
                            {
                                if (!blockModelBankBuilder.ContainsKey(GreenCrab))
                                {
                                    AddBlock(GreenCrab);
                                }
                            }
                            break;

                        case "blueCrab":
                            {
                                if (!blockModelBankBuilder.ContainsKey(BlueCrab))
                                {
                                    AddBlock(BlueCrab);
                                }
                            }
                            break;

                        case "yellowCrab":
                            {
                                if (!blockModelBankBuilder.ContainsKey(YellowCrab))
                                {
                                    AddBlock(YellowCrab);
                                }
                            }
                            break;

                        case "cyanCrab":
                            {
                                if (!blockModelBankBuilder.ContainsKey(CyanCrab))
                                {
                                    AddBlock(CyanCrab);
                                }
                            }
                            break;

                        case "purpleCrab":
                            {
                                if (!blockModelBankBuilder.ContainsKey(PurpleCrab))
                                {
                                    AddBlock(PurpleCrab);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the bank clone for a template, creating and numbering it on first use. Callers
        /// can therefore use the result's Id without checking the bank first.
        /// </summary>
        private BlockModel AddBlock(BlockModel targetBlock)
        {
            if (blockModelBankBuilder.ContainsKey(targetBlock))
            {
                return blockModelBankBuilder[targetBlock];
            }

            // The bank holds a clone, so numbering it never changes the inspector template or the
            // scene instance.
            BlockModel builderBlockModel = (BlockModel) targetBlock.Clone();
            builderBlockModel.Id = blockModelId++;

            blockModelBankBuilder.Add(builderBlockModel, builderBlockModel);

            // Membership in UsedColors is decided here, so any route that adds a base colour
            // counts it, including generated views, targets and surprise views.
            if (builderBlockModel.Equals(Red) || builderBlockModel.Equals(Blue) || builderBlockModel.Equals(Yellow) ||
                builderBlockModel.Equals(Green) || builderBlockModel.Equals(Cayn) || builderBlockModel.Equals(Purple) ||
                builderBlockModel.Equals(Black))
            {
                UsedColors.Add(builderBlockModel);
            }

            return builderBlockModel;
        }

        /// <summary>
        /// Adds a clone of mainBlock that binds four placed corner pieces, and puts it on the
        /// anchor position's block stack. The anchor is the position holding the left-top piece.
        /// </summary>
        private void AddCompositeBlock(
            CellPositionModel leftTopCellPos,
            BlockModel mainBlock,
            BlockModel leftTopBlock,
            BlockModel rightTopBlock,
            BlockModel leftBottomBlock,
            BlockModel rightBottomBlock)
        {
            int column = leftTopCellPos.Column;
            int row = leftTopCellPos.Row;

            // Ids follow the order left-top, right-top, left-bottom, right-bottom. The column and
            // row lists below use the same order.
            List<int> triggerBlocksId = new List<int>
                                        {
                                            blockModelBankBuilder[leftTopBlock].Id,
                                            blockModelBankBuilder[rightTopBlock].Id,
                                            blockModelBankBuilder[leftBottomBlock].Id,
                                            blockModelBankBuilder[rightBottomBlock].Id
                                        };

            CompositionBlockModel compositionBlockModel = (CompositionBlockModel) mainBlock.Clone();
            compositionBlockModel.Id = blockModelId++;
            compositionBlockModel.TriggerBlocks = new List<int>(triggerBlocksId);
            // The right-hand pieces are at column + 1, and the bottom pieces are at row - 1. For
            // example, an anchor at column 2, row 5 gives columns 2,3,2,3 and rows 5,5,4,4.
            compositionBlockModel.TriggerBlocksColumns = new List<int> {column, column + 1, column, column + 1};
            compositionBlockModel.TriggerBlocksRows = new List<int> {row, row, row - 1, row - 1};

            // No ContainsKey check here. Each anchor gets its own clone and id, and adding an
            // equal model twice would throw.
            blockModelBankBuilder.Add(compositionBlockModel, compositionBlockModel);
            // Inserted at index 0, so the composition block sits before the corner piece already
            // on this stack.
            leftTopCellPos.BlockStack.Insert(0, compositionBlockModel.Id);
        }

        /// <summary>
        /// Completes the cell bank: plague and web generators, ivy and ice cells, and catch cells
        /// placed on the grid for each duckable target.
        /// </summary>
        private void RefillCellBank(InGameModel inGame)
        {
            // Any block of the plague family makes a plague generator. AddPlagueGenerator is
            // called with the emitter and spread block of that family; the web family below works
            // the same way.
            if (blockModelBankBuilder.ContainsKey(PlagueEmitter) || blockModelBankBuilder.ContainsKey(Plague) || blockModelBankBuilder.ContainsKey(Plague2))
            {
                AddPlagueGenerator(PlagueEmitter, Plague, inGame);
            }

            if (blockModelBankBuilder.ContainsKey(WebEmitter) || blockModelBankBuilder.ContainsKey(Web))
            {
                AddPlagueGenerator(WebEmitter, Web, inGame);
            }
            
            if (blockModelBankBuilder.ContainsKey(ivyBlock) && !cellModelBankBuilder.ContainsKey(ivyCell))
            {
                AddCell(ivyCell);
            }

            // Snowman1 and Snowman2 need their ice cells in the bank. TuneBlocks then points each
            // snowman at its cell's id.
            if (blockModelBankBuilder.ContainsKey(Snowman1) && !cellModelBankBuilder.ContainsKey(Ice1))
            {
                AddCell(Ice1);
            }

            if (blockModelBankBuilder.ContainsKey(Snowman2) && !cellModelBankBuilder.ContainsKey(Ice2))
            {
                AddCell(Ice2);
            }

            // One catch cell per duckable target, each pointing at that target's bank id.
            // UsedDuckable holds bank clones, so the id is valid.
            HashSet<CellModel> catchCellModels = new HashSet<CellModel>();
            foreach (BlockModel targetBlock in UsedDuckable)
            {
                BlockCatchCellModel blockCatchCellModel = (BlockCatchCellModel) CatchCell.Clone();

                blockCatchCellModel.Id = cellModelId++;
                blockCatchCellModel.TargetBlock = targetBlock.Id;

                cellModelBankBuilder.Add(blockCatchCellModel, blockCatchCellModel);
                catchCellModels.Add(blockCatchCellModel);
            }

            // With no configured catch positions, each column gets the catch cells on its first
            // position, counting from row 0, that already has a cell. For example, if rows 0 and 1
            // of column 1 are empty and row 2 has a cell, the cells go on (1,2). A column with no
            // cells gets none.
            if (inGameSettings.CatchCellPositions.Count == 0)
            {
                for (int column = 0; column < inGame.GridWidth; column++)
                {
                    for (int row = 0; row < inGame.GridHeight; row++)
                    {
                        CellPositionModel bottomCell = inGame.GetCellPositionByCoordinates(column, row);
                        if (bottomCell.CellStack.Count > 0)
                        {
                            foreach (CellModel blockCatchCellModel in catchCellModels)
                            {
                                bottomCell.CellStack.Add(blockCatchCellModel.Id);
                            }

                            // Stops at the first qualifying row, so each column gets the catch
                            // cells at most once.
                            break;
                        }
                    }
                }
            }
            else
            {
                // Configured positions with an empty cell stack are skipped. A position listed
                // twice receives the catch cell ids twice.
                for (int i = 0; i < inGameSettings.CatchCellPositions.Count; i++)
                {
                    CellPositionModel bottomCell =
                        inGame.GetCellPositionByCoordinates(inGameSettings.CatchCellPositions[i].Column,
                                                            inGameSettings.CatchCellPositions[i].Row);
                    if (bottomCell.CellStack.Count == 0)
                    {
                        continue;
                    }

                    foreach (CellModel blockCatchCellModel in catchCellModels)
                    {
                        bottomCell.CellStack.Add(blockCatchCellModel.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Clones the plague generator template. Its static triggers are the emitter's id when the
        /// emitter is in the bank, and its dynamic triggers and stack are the spread block's id.
        /// The clone is placed on the first grid position that has a cell.
        /// </summary>
        private void AddPlagueGenerator(BlockModel emitter, BlockModel plague, InGameModel inGame)
        {
            PlagueGeneratorCellModel plagueGeneratorModel = (PlagueGeneratorCellModel) PlagueGenerator.Clone();
            plagueGeneratorModel.Id = cellModelId++;

            // Without an emitter in the bank, StaticTriggerBlocks is empty rather than null.
            if (blockModelBankBuilder.TryGetValue(emitter, out BlockModel plagueEmitter))
            {

                plagueGeneratorModel.StaticTriggerBlocks = new List<int> {plagueEmitter.Id};
            }
            else
            {
                plagueGeneratorModel.StaticTriggerBlocks = new List<int>();
            }
            
            // The spreading block is added to the bank here when missing. RefillBlockBank adds Plague
            // when an emitter or Plague2 is present and Web when an emitter is present, but
            // RefillCellBank also calls this when only the spread block itself is present.
            BlockModel plagueModel = AddBlock(plague);
            plagueGeneratorModel.DynamicTriggerBlocks = new List<int> {plagueModel.Id};
            plagueGeneratorModel.PlagueBlockStack = new List<int> {plagueModel.Id};

            cellModelBankBuilder.Add(plagueGeneratorModel, plagueGeneratorModel);

            // The first match in FillGrid's column-major order, so the generator lands on the
            // lowest-indexed column with any cell. The grid needs at least one such position,
            // because a null result would throw on the next line.
            CellPositionModel bottomCell = inGame.CellPositionModels.FirstOrDefault(cp => cp.CellStack.Count > 0);
            bottomCell.CellStack.Add(plagueGeneratorModel.Id);
        }

        /// <summary>
        /// Unlike AddBlock, this doesn't check for duplicates. Callers check ContainsKey first,
        /// since Dictionary.Add throws on an equal key.
        /// </summary>
        private CellModel AddCell(CellModel targetCell)
        {
            CellModel builderCellModel = (CellModel) targetCell.Clone();
            builderCellModel.Id = cellModelId++;
            cellModelBankBuilder.Add(builderCellModel, builderCellModel);

            return builderCellModel;
        }

        /// <summary>
        /// Sets the values that link bank blocks to other bank entries. The banks are complete at
        /// this point, so every id referenced here exists.
        /// </summary>
        private void TuneBlocks(InGameModel inGame)
        {
            int generatedTntSteps = inGameSettings.TntMoves;

            // Every TNT block in the bank gets the level's TntMoves, whatever value its template
            // had.
            foreach (TntBlockModel tntBlockModel in blockModelBankBuilder.Values.OfType<TntBlockModel>())
            {
                tntBlockModel.StepCount = generatedTntSteps;
            }

            // One list instance is shared by all shuffle blocks, holding only the base colours
            // actually in the bank.
            List<int> employedColorIds = UsedColors.Select(b => b.Id).ToList();

            foreach (ColorShuffleBlockModel colorShuffleBlockModel in blockModelBankBuilder.Values.OfType<ColorShuffleBlockModel>())
            {
                colorShuffleBlockModel.AvailableBlocks = employedColorIds;
            }


            if (blockModelBankBuilder.ContainsKey(Cave1))
            {
                // Crab1 is added here when missing, since Cave1 may have come only from a target.
                BlockModel blockModel = AddBlock(Crab1);
                // Every bank block equal to Cave1 is cast to CrabGeneratorBlockModel, so the Cave1
                // template must be of that type or the cast throws.
                foreach (BlockModel target in blockModelBankBuilder.Values.Where(b => b.Equals(Cave1)))
                {
                    ((CrabGeneratorBlockModel) target).TargetBlock = blockModel.Id;
                }
            }

            if (blockModelBankBuilder.ContainsKey(Cave2))
            {
                BlockModel blockModel = AddBlock(Crab2);

                foreach (BlockModel target in blockModelBankBuilder.Values.Where(b => b.Equals(Cave2)))
                {
                    ((CrabGeneratorBlockModel) target).TargetBlock = blockModel.Id;
                }
            }

            // Same pattern for ice: each snowman's TargetCell becomes the id of its ice cell,
            // added here if RefillCellBank has not added it yet.
            if (blockModelBankBuilder.ContainsKey(Snowman1))
            {
                if (!cellModelBankBuilder.ContainsKey(Ice1))
                {
                    AddCell(Ice1);
                }

                CellModel cellModel = cellModelBankBuilder[Ice1];
                foreach (BlockModel target in blockModelBankBuilder.Values.Where(b => b.Equals(Snowman1)))
                {
                    ((IceGeneratorBlockModel) target).TargetCell = cellModel.Id;
                }
            }

            if (blockModelBankBuilder.ContainsKey(Snowman2))
            {
                if (!cellModelBankBuilder.ContainsKey(Ice2))
                {
                    AddCell(Ice2);
                }

                CellModel cellModel = cellModelBankBuilder[Ice2];

                foreach (BlockModel target in blockModelBankBuilder.Values.Where(b => b.Equals(Snowman2)))
                {
                    ((IceGeneratorBlockModel) target).TargetCell = cellModel.Id;
                }
            }

            // A snapshot of the bank as an array, used for the view search below.
            var bankBlocks = new BlockModel[blockModelBankBuilder.Values.Count];
            blockModelBankBuilder.Values.CopyTo(bankBlocks, 0);           

            foreach (var surpriseBlock in blockModelBankBuilder.Values.OfType<SupriseBlockModel>())
            {
                // Array sizes follow views and countProbs. viewProbs must have at least as many
                // entries as views, or the index below throws.
                surpriseBlock.spawningBlocks = new int[surpriseBlock.views.Count];
                surpriseBlock.spawnProbabilities = new float[surpriseBlock.views.Count];
                surpriseBlock.countProbabilities = new float[surpriseBlock.countProbs.Count];

                for (int i = 0; i < surpriseBlock.views.Count; i++)
                {
                    string v = surpriseBlock.views[i];
                    BlockModel bl = null;
                    // The search has no break, so with several bank blocks sharing a view, the
                    // last one wins.
                    for (int j = 0; j < bankBlocks.Length; j++)
                    {
                        if (bankBlocks[j].View == v)
                        {
                            bl = bankBlocks[j];
                        }
                    }
                    // A view with no bank block is logged, and its slot keeps the default id 0.
                    if (bl == null)
                    {
                        Debug.LogError("No block with view :: " + v);
                    }
                    else
                    {
                        surpriseBlock.spawningBlocks[i] = bl.Id;
                    }

                    // The probability is copied even when the block lookup failed.
                    surpriseBlock.spawnProbabilities[i] = surpriseBlock.viewProbs[i];

                }

                for (int i = 0; i < surpriseBlock.countProbs.Count; i++)
                {
                    surpriseBlock.countProbabilities[i] = surpriseBlock.countProbs[i];
                }
            }
        }

        private void TuneCells(InGameModel inGame)
        {

        }

        /// <summary>
        /// Builds generation rules and one generator cell for each position that has generator
        /// settings. First it finds collected label targets that the grid alone cannot satisfy and
        /// gives them extra spawn rules.
        /// </summary>
        private void AddGenerators(InGameModel inGame)
        {
            GenerationSettings settings = inGameSettings.genSettings;
            // The setting named maxSameInARow is stored as MaxSameInColumn.
            inGame.MaxSameInColumn = settings.maxSameInARow;
            inGame.LimitTargetGeneration = settings.limitTargetsGeneration;
            inGame.GenerationRulesModels = new List<GenerationRulesModel>();
            HashSet<BlockModel> targetDucks = new HashSet<BlockModel>();
            HashSet<BlockModel> targetLabels = new HashSet<BlockModel>();
            HashSet<BlockModel> targetConvertivles = new HashSet<BlockModel>();

            // The shortfall check runs only for blocks collected by a block win condition.
            foreach (KeyValuePair<BlockModel, BlockWinConditionModel> pair in UsedCollectable)
            {
                BlockModel target = pair.Key;
                BlockWinConditionModel winCondition = pair.Value;

                // Targets with the view "jb_drib" or "cats_octopus" are never checked for a
                // shortfall.
                if(target.View == "jb_drib" || target.View == "cats_octopus")
                {
                    continue;
                }

                // Counts every id of the condition, so multi-block targets pool their counts. For
                // example, ids 1004 and 1005 with 3 and 2 on the grid give 5. Against a
                // TargetBlockCount of 8, the target is short.
                int blocksOnGrid = 0;
                foreach (int blockId in winCondition.TargetBlocks)
                {
                    blocksOnGrid += CountBlockOnGrid(blockId, inGame);
                }

                if (blocksOnGrid < winCondition.TargetBlockCount)
                {
                    // The checks run in order: duckable, then label, then anything that is not a
                    // base colour or TNT. A target lands in at most one set.
                    if (UsedDuckable.Contains(target))
                    {
                        targetDucks.Add(target);
                    }
                    else if (UsedLabels.Contains(target))
                    {
                        targetLabels.Add(target);
                    }
                    else if(!UsedColors.Contains(target) && !UsedTnts.Contains(target))
                    {
                        targetConvertivles.Add(target);
                    }
                }
            }

            // Rule ids start at 1000 and increase for every candidate rule, including ones that
            // are merged or dropped, so stored ids can skip values.
            int ruleId = 1000;
            for (int column = 0; column < inGame.GridWidth; column++)
            {
                for (int row = 0; row < inGame.GridHeight; row++)
                {
                    List<int> generationRulesList = new List<int>();
                    // Positions without generator settings get no generator cell.
                    SingleGeneratorSettings sgs = settings.GetSettings(column, row);
                    if(sgs == null)
                    {
                        continue;
                    }

                    foreach (string view in sgs.probs.Keys)
                    {

                        // Each view must resolve to a bank block, since GetBlockByView returns
                        // null otherwise. settings.MaxOnGrid must also have an entry for the view,
                        // or the indexer throws.
                        int genId = AddGenerationRule(
                            inGame,
                            new GenerationRulesModel
                            {
                                BlockCompatibilityMask = 1,
                                Blocks = new List<int> {GetBlockByView(view).Id},
                                Chance = sgs.probs[view],
                                Id = ruleId++,
                                LayerId = 1,
                                MaxOnGrid = settings.MaxOnGrid[view],
                                MinOnGrid = -1,
                                StopGenerationCondition = -1
                            }
                        );

                        generationRulesList.Add(genId);
                    }

                    // A total chance of 0.2 is split evenly among short label targets. For
                    // example, 2 labels get 0.1 each, and 3 get about 0.0667 each.
                    float targetGenerationChance = targetLabels.Count > 0 ? 0.2f / targetLabels.Count : 0;
                    foreach (BlockModel target in targetLabels)
                    {
                        // Each label rule stops once the win condition collecting that label is
                        // met. It uses layer 2, apart from the layer-1 view rules.
                        int genId = AddGenerationRule(
                            inGame,
                            new GenerationRulesModel
                            {
                                BlockCompatibilityMask = 1,
                                Blocks = new List<int> {target.Id},
                                Chance = targetGenerationChance,
                                Id = ruleId++,
                                LayerId = 2,
                                MaxOnGrid = -1,
                                MinOnGrid = -1,
                                StopGenerationCondition = UsedCollectable[target].Id,
                            }
                        );

                        generationRulesList.Add(genId);
                    }

                    // Drops the -1 entries that AddGenerationRule returns for zero-chance rules.
                    List<int> filteredGenerationRulesList = new List<int>();
                    foreach (int genId in generationRulesList)
                    {
                        if (genId != -1)
                        {
                            filteredGenerationRulesList.Add(genId);
                        }
                    }

                    generationRulesList = filteredGenerationRulesList;

                    // Each position starts with its own numbered clone of the generator template,
                    // carrying its rules and a copy of its sectors.
                    BlockGeneratorCellModel generatorForCell = (BlockGeneratorCellModel) Generator.Clone();
                    generatorForCell.Id = cellModelId++;
                    generatorForCell.GenerationRules = generationRulesList;
                    generatorForCell.SectorList = new List<int>(sgs.sectors);

                    // When the bank already holds a generator equal to this clone, that one is
                    // reused. The counter steps back so its id goes to the next new cell. For
                    // example, a clone numbered 1010 that matches an existing generator leaves
                    // 1010 for the next cell.
                    if (cellModelBankBuilder.ContainsKey(generatorForCell))
                    {
                        generatorForCell = cellModelBankBuilder[generatorForCell] as BlockGeneratorCellModel;
                        cellModelId--;
                    }
                    else
                    {
                        cellModelBankBuilder.Add(generatorForCell, generatorForCell);
                    }

                    // A generator cannot go on a position without cells. A toast and console error
                    // report it, but a newly created generator model stays in the bank.
                    CellPositionModel bottomCellPos = inGame.GetCellPositionByCoordinates(column, row);
                    if (bottomCellPos.CellStack.Count <= 0)
                    {
                        Toast.LogWithConsole("Cant place generator on empty position c: "+column+" r: "+row, Toast.LogLevel.Error, 4f);
                    }
                    else
                    {
                        bottomCellPos.CellStack.Add(generatorForCell.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 for a chance approximately equal to zero, which means no rule. If an existing
        /// rule Equals the new one, its id is returned. Otherwise the new rule is stored and its
        /// own id returned.
        /// </summary>
        private int AddGenerationRule(InGameModel inGame, GenerationRulesModel rule)
        {
            if (Mathf.Approximately(0f, rule.Chance))
            {
                return -1;
            }

            foreach (GenerationRulesModel generationRule in inGame.GenerationRulesModels)
            {
                if (rule.Equals(generationRule))
                {
                    return generationRule.Id;
                }
            }

            inGame.GenerationRulesModels.Add(rule);
            return rule.Id;
        }

        /// <summary>
        /// Counts every occurrence of the id across all block stacks, including repeats inside one
        /// stack.
        /// </summary>
        private int CountBlockOnGrid(int blockId, InGameModel inGame)
        {
            int counter = 0;
            foreach (CellPositionModel cellPositionModel in inGame.CellPositionModels)
            {
                foreach (int id in cellPositionModel.BlockStack)
                {
                    if (id == blockId)
                    {
                        counter++;
                    }
                }   
            }

            return counter;
        }

        /** Hints **/
        private void AddHints(InGameModel inGame)
        {
            // One hint model per editor hint, with grid and skills locked. Unlocked and visible
            // positions are split into parallel column and row collections, so entry i of each
            // list describes the same position.
            inGame.Hints = new List<InGameHintModel>();
            foreach (Hint hint in hintSelector.Hints)
            {
                inGame.Hints.Add(new InGameHintModel
                                 {
                                     LockGrid = true,
                                     UnlockedCellPosColumns = hint.UnlockedCellPositions.Select(cp => cp.Column).ToList(),
                                     UnlockedCellPosRows = hint.UnlockedCellPositions.Select(cp => cp.Row).ToList(),
                                     LockSkills = true,
                                     InGameUIMaskModel = new InGameUIMaskModel(new int[] {}, false, false, false,
                                                                               hint.UnlockedBoosterIndexes.ToArray(),
                                                                               hint.VisibleCellPositions.Select(
                                                                                         cp => cp.Column).ToArray(),
                                                                               hint.VisibleCellPositions.Select(cp => cp.Row).ToArray()),
                                     MoveNumber = hint.Moves,
                                     HintMessage = hint.HintMessage,
                                     ShowNextButton = hint.ShowNextButton
                                 });
            }
        }

        /// <summary>
        /// Copies editor events one-to-one. Must run before RefillBlockBank, which decides event
        /// blocks from these type strings.
        /// </summary>
        private void AddEvents(InGameModel inGame)
        {
            inGame.Events = new List<InGameEventModel>();
            foreach (InGameEvent e in eventSelector.Events)
            {
                inGame.Events.Add(new InGameEventModel
                                  {
                                      MoveNumber = e.Moves,
                                      Row = e.Row,
                                      Column = e.Column,
                                      Type = e.Type
                                  });
            }
        }

        /// <summary>
        /// Arising limits come from crabSettings: its MaxOnGrid and its GenerationVariants as the
        /// intervals.
        /// </summary>
        private void AddRising(InGameModel inGame)
        {
            inGame.ArisingModel = new InGameArisingModel();
            inGame.ArisingModel.MaxOnGrid = crabSettings.MaxOnGrid;
            inGame.ArisingModel.Intervals = crabSettings.GenerationVariants;
        }

        /// <summary>
        /// A missing tunnel still produces an empty tunnel model. An existing one is cloned, so
        /// later edits in the editor don't reach the built model.
        /// </summary>
        private void AddTunnel(InGameModel inGame)
        {
            if(tunnelEditor.Tunnel == null)
            {
                inGame.Tunnel = new InGameTunnelModel();
            }
            else
            {
                inGame.Tunnel = (InGameTunnelModel) tunnelEditor.Tunnel.Clone();
            }
        }

        /// <summary>
        /// Bear areas are cloned one by one, and a null source list becomes an empty list. An entry
        /// whose Clone is not a BearCellAreaModel would be stored as null by the as cast.
        /// </summary>
        private void AddBearAreas(InGameModel inGame)
        {
            List<BearCellAreaModel> bearAreaModels = bearsEditor.BearAreaModels;
            if(bearAreaModels == null)
            {
                inGame.BearAreas = new List<BearCellAreaModel>();
            }
            else
            {
                
                List<BearCellAreaModel> cloneBearAreaModels = new List<BearCellAreaModel>();
                for (int i = 0; i < bearAreaModels.Count; i++)
                {
                    cloneBearAreaModels.Add(bearAreaModels[i].Clone() as BearCellAreaModel);
                }
                inGame.BearAreas = cloneBearAreaModels;
            }
        }

        /** UTILS **/
        // Used for gens
        private BlockModel GetBlockByView(string view)
        {
            // Returns the first bank block with this view, or null. TuneBlocks' surprise search
            // keeps the last match instead, which matters only when two bank blocks share a view.
            foreach (BlockModel blockModel in blockModelBankBuilder.Values)
            {
                if (blockModel.View == view)
                {
                    return blockModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Appends a clone of each conveyer's base model. Build never assigns inGame.Conveyers, so
        /// the list must already exist on the new InGameModel.
        /// </summary>
        private void AddConveyers(InGameModel inGame)
        {
            for (int i = 0; i < Conveyers.Count; i++)
            {
                InGameConveyerModel model = (InGameConveyerModel) Conveyers[i]._baseModel.Clone();
                inGame.Conveyers.Add(model);
            }
        }

        /// <summary>
        /// Inspector references to the template providers behind the private model properties. Each
        /// must be set, since every property dereferences its provider directly.
        /// </summary>
        [Header("Models")] [SerializeField] private MonoBehavioursModelProvider horizontalStrip;
        [SerializeField] private MonoBehavioursModelProvider verticalStrip;
        [SerializeField] private MonoBehavioursModelProvider cross;
        [SerializeField] private MonoBehavioursModelProvider multicolor;
        [SerializeField] private MonoBehavioursModelProvider lightning;
        [SerializeField] private MonoBehavioursModelProvider tornado;
        [SerializeField] private MonoBehavioursModelProvider drib;
        [SerializeField] private MonoBehavioursModelProvider backet;
        [SerializeField] private MonoBehavioursModelProvider web;
        [SerializeField] private MonoBehavioursModelProvider webEmitter;
        [SerializeField] private MonoBehavioursModelProvider plague;
        [SerializeField] private MonoBehavioursModelProvider plague2;
        [SerializeField] private MonoBehavioursModelProvider plagueEmitter;
        [SerializeField] private MonoBehavioursModelProvider snowman1;
        [SerializeField] private MonoBehavioursModelProvider snowman2;
        [SerializeField] private MonoBehavioursModelProvider ice1;
        [SerializeField] private MonoBehavioursModelProvider ice2;
        [SerializeField] private MonoBehavioursModelProvider plagueGenerator;

        [SerializeField] private MonoBehavioursModelProvider red;
        [SerializeField] private MonoBehavioursModelProvider green;
        [SerializeField] private MonoBehavioursModelProvider yellow;
        [SerializeField] private MonoBehavioursModelProvider blue;
        [SerializeField] private MonoBehavioursModelProvider cayn;
        [SerializeField] private MonoBehavioursModelProvider purple;
        [SerializeField] private MonoBehavioursModelProvider black;
        [SerializeField] private MonoBehavioursModelProvider pumpkin;

        [SerializeField] private MonoBehavioursModelProvider redTnt;
        [SerializeField] private MonoBehavioursModelProvider greenTnt;
        [SerializeField] private MonoBehavioursModelProvider yellowTnt;
        [SerializeField] private MonoBehavioursModelProvider blueTnt;
        [SerializeField] private MonoBehavioursModelProvider caynTnt;
        [SerializeField] private MonoBehavioursModelProvider purpleTnt;
        [SerializeField] private MonoBehavioursModelProvider blackTnt;

        [SerializeField] private MonoBehavioursModelProvider crab1;
        [SerializeField] private MonoBehavioursModelProvider crab2;
        [SerializeField] private MonoBehavioursModelProvider cave1;
        [SerializeField] private MonoBehavioursModelProvider cave2;
        [SerializeField] private MonoBehavioursModelProvider pearl;

        /// <summary>
        /// Template for the per-duckable catch cells built in RefillCellBank. Its model must be a
        /// BlockCatchCellModel for the cast there.
        /// </summary>
        [SerializeField] private MonoBehavioursModelProvider catchCell;
        /// <summary>
        /// Inspector lists behind the Duckables and Labels sets, which FillWinConditions uses to
        /// classify targets.
        /// </summary>
        [SerializeField] private List<MonoBehavioursModelProvider> duckables;
        [SerializeField] private List<MonoBehavioursModelProvider> labels;

        /// <summary>
        /// Provider for the Generator template. Its model must be a BlockGeneratorCellModel, since
        /// AddGenerators casts every clone to that type.
        /// </summary>
        [SerializeField] private MonoBehavioursModelProvider generator;

        /// <summary>
        /// Composite groups: a Main template plus four corner pieces. The Main model must be a
        /// CompositionBlockModel for AddCompositeBlock's cast.
        /// </summary>
        [Header("Octopus")] [SerializeField] private MonoBehavioursModelProvider octopusMain;
        [SerializeField] private MonoBehavioursModelProvider octopusLeftTop;
        [SerializeField] private MonoBehavioursModelProvider octopusRightTop;
        [SerializeField] private MonoBehavioursModelProvider octopusLeftBottom;
        [SerializeField] private MonoBehavioursModelProvider octopusRightBottom;

        [Header("Apple Basket")] [SerializeField] private MonoBehavioursModelProvider basketMain;
        [SerializeField] private MonoBehavioursModelProvider basketLeftTop;
        [SerializeField] private MonoBehavioursModelProvider basketRightTop;
        [SerializeField] private MonoBehavioursModelProvider basketLeftBottom;
        [SerializeField] private MonoBehavioursModelProvider basketRightBottom;

        [Header("Pirate")] [SerializeField] private MonoBehavioursModelProvider pirateMain;
        [SerializeField] private MonoBehavioursModelProvider pirateLeftTop;
        [SerializeField] private MonoBehavioursModelProvider pirateRightTop;
        [SerializeField] private MonoBehavioursModelProvider pirateLeftBottom;
        [SerializeField] private MonoBehavioursModelProvider pirateRightBottom;

        [Header("Ghost")] [SerializeField] private MonoBehavioursModelProvider ghostMain;
        [SerializeField] private MonoBehavioursModelProvider ghostLeftTop;
        [SerializeField] private MonoBehavioursModelProvider ghostRightTop;
        [SerializeField] private MonoBehavioursModelProvider ghostLeftBottom;
        [SerializeField] private MonoBehavioursModelProvider ghostRightBottom;

        //crabs
        [Header("Crabs")] [SerializeField] private MonoBehavioursModelProvider redCrab;
        [SerializeField] private MonoBehavioursModelProvider greenCrab;
        [SerializeField] private MonoBehavioursModelProvider yellowCrab;
        [SerializeField] private MonoBehavioursModelProvider blueCrab;
        [SerializeField] private MonoBehavioursModelProvider cyanCrab;
        [SerializeField] private MonoBehavioursModelProvider purpleCrab;

        //hline
        [Header("Hline")] [SerializeField] private MonoBehavioursModelProvider redHline;
        [SerializeField] private MonoBehavioursModelProvider greenHline;
        [SerializeField] private MonoBehavioursModelProvider yellowHline;
        [SerializeField] private MonoBehavioursModelProvider blueHline;
        [SerializeField] private MonoBehavioursModelProvider cyanHline;
        [SerializeField] private MonoBehavioursModelProvider purpleHline;
        [SerializeField] private MonoBehavioursModelProvider blackHline;

        //vline
        [Header("Vline")] [SerializeField] private MonoBehavioursModelProvider redVline;
        [SerializeField] private MonoBehavioursModelProvider greenVline;
        [SerializeField] private MonoBehavioursModelProvider yellowVline;
        [SerializeField] private MonoBehavioursModelProvider blueVline;
        [SerializeField] private MonoBehavioursModelProvider cyanVline;
        [SerializeField] private MonoBehavioursModelProvider purpleVline;
        [SerializeField] private MonoBehavioursModelProvider blackVline;
        //bomb
        [Header("Bombs")] [SerializeField] private MonoBehavioursModelProvider redBomb;
        [SerializeField] private MonoBehavioursModelProvider greenBomb;
        [SerializeField] private MonoBehavioursModelProvider yellowBomb;
        [SerializeField] private MonoBehavioursModelProvider blueBomb;
        [SerializeField] private MonoBehavioursModelProvider cyanBomb;
        [SerializeField] private MonoBehavioursModelProvider purpleBomb;
        [SerializeField] private MonoBehavioursModelProvider blackBomb;
        //helper
        [Header("Helpers")] [SerializeField] private MonoBehavioursModelProvider redHelper;
        [SerializeField] private MonoBehavioursModelProvider greenHelper;
        [SerializeField] private MonoBehavioursModelProvider yellowHelper;
        [SerializeField] private MonoBehavioursModelProvider blueHelper;
        [SerializeField] private MonoBehavioursModelProvider cyanHelper;
        [SerializeField] private MonoBehavioursModelProvider purpleHelper;
        [SerializeField] private MonoBehavioursModelProvider blackHelper;

        // butterfly
        [Header("Butterflys")]
        [SerializeField]
        private MonoBehavioursModelProvider redButterfly;

        [SerializeField] private MonoBehavioursModelProvider greenButterfly;
        [SerializeField] private MonoBehavioursModelProvider yellowButterfly;
        [SerializeField] private MonoBehavioursModelProvider blueButterfly;
        [SerializeField] private MonoBehavioursModelProvider cyanButterfly;
        [SerializeField] private MonoBehavioursModelProvider purpleButterfly;

        //Arising
        [Header("ArisingBlocks")]
        [SerializeField]
        private MonoBehavioursModelProvider redArising;

        [SerializeField] private MonoBehavioursModelProvider greenArising;
        [SerializeField] private MonoBehavioursModelProvider yellowArising;
        [SerializeField] private MonoBehavioursModelProvider blueArising;
        [SerializeField] private MonoBehavioursModelProvider cyanArising;
        [SerializeField] private MonoBehavioursModelProvider purpleArising;
        // CATS OCTOPUS
        [Header("CATS OCTOPUS")]
        [SerializeField] private MonoBehavioursModelProvider catsOctopus;

        [Header("Ivy")]
        [SerializeField] private MonoBehavioursModelProvider IvyBlock;
        [SerializeField] private MonoBehavioursModelProvider IvyCell;

        /// <summary>
        /// Conveyer sources read by AddConveyers. Only each entry's _baseModel is cloned into the
        /// built model.
        /// </summary>
        [SerializeField] private List<MonoBehavioursModelProvider> Conveyers;

        /// <summary>
        /// Set at the start of each Build from the API settings. It chooses between the per-colour
        /// specials and the strip and cross specials in RefillBlockBank.
        /// </summary>
        private bool isPirateCats;
        /// <summary>
        /// Fetched at the start of each Build. Its currentGame decides whether events add
        /// butterflies or colour crabs.
        /// </summary>
        private EditorGEManager gem;
    }
}
