/*
 * Loads a level model into the scene's editor components and writes the edited state back out.
 * LoadLevel and LoadInGame take one InGameModel through a fixed chain: first the grid is rebuilt
 * by drawing brushes for each cell position, then settings, targets, hints, events, tunnel, crabs,
 * bear areas and conveyers are filled from the same model. LoadEmptyInGame resets the grid and
 * generation settings and clears the targets, hints and events. ExportLevel does not read these
 * components directly; it asks inGameModelBuilder to build a fresh InGameModel.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.scripts.inGame;
using UnityEngine;

#endregion

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class InGameEditorFacade : MonoBehaviour
    {
        [SerializeField]
        public EditorGrid grid;

        [SerializeField]
        public BrushSelector brushSelector;

        [SerializeField]
        public InGameSettings inGameSettings;

        [SerializeField]
        private TargetSelector targetSelector;
        
        [SerializeField]
        private InGameModelBuilder inGameModelBuilder;

        [SerializeField]
        private HintSelector hintSelector;

        [SerializeField]
        private EventSelector eventSelector;

        [SerializeField]
        private TunnelEditor tunnelEditor;
        
        [SerializeField]
        private BearsEditor bearsEditor;
        
        [SerializeField]
        private MultiGridEditor multiGridEditor;

        [SerializeField]
        private CrabsSettings crabSettings;

        /// <summary>
        /// Indexed in step with inGame.Conveyers by InitConveyers, so it needs at least as many
        /// entries as the loaded level has conveyers.
        /// </summary>
        [SerializeField]
        private List<Assets.Scripts.Utils.MVVMUtils.MonoBehavioursModelProvider> conveyerModels;
        
        public void LoadEmptyInGame()
        {
            // An empty board defaults to 8 columns by 8 rows.
            LoadEmptyInGame(8,8);
        }

        public void LoadEmptyInGame(int w, int h)
        {
            grid.Init(w, h);
            // Only this path checks inGameSettings for null; the loading paths use it directly.
            if (inGameSettings != null)
            {
                if (inGameSettings.genSettings == null)
                {
                    inGameSettings.genSettings = new GenerationSettings();
                }
                // Generation settings are resized to the new grid size, and are created first if
                // missing.
                inGameSettings.genSettings.Resize(w, h);
                // Queues and both marker lists are replaced with new empty instances rather than
                // cleared.
                inGameSettings.queues = new GenerationQueuesModel();
                inGameSettings.CatchCellPositions = new List<CellPositionLayout>();
                inGameSettings.GeneratorCellPositions = new List<CellPositionLayout>();
            }
            // Only targets, hints and events are cleared here; tunnel, bear, crab, multi-grid and
            // conveyer state keep whatever was loaded before.
            targetSelector.DeleteAllTargets();
            hintSelector.DeleteAllHints();
            eventSelector.DeleteAllEvents();
        }

        public void LoadLevel(LvlModel level)
        {
            // IsBoss is set only on this path, and settings are initialised here and again inside
            // LoadInGame. Calling LoadInGame alone leaves IsBoss unchanged.
            InitInGameSettings(level);
            LoadInGame(level.InGame);
        }

        public void LoadInGame(InGameModel inGame)
        {
            // The grid goes first because InitHints resolves hint cells through the grid indexer.
            InitGrid(inGame);
            InitInGameSettings(inGame);
            InitTargets(inGame);
            InitHints(inGame);
            InitEvents(inGame);
            InitTunnel(inGame);
            InitCrabs(inGame);
            InitBearAreas(inGame);
            InitConveyers(inGame);
            multiGridEditor.TransitionThreshold = inGame.SectorTransitionThreshold;
            // Markers are activated last, after InitInGameSettings has created them with
            // MakeMarkers.
            inGameSettings.ActivateMarkers();
        }

        private void InitCrabs(InGameModel inGame)
        {
            // With no ArisingModel, the crab settings keep the values from the previously loaded
            // level.
            if (inGame.ArisingModel != null)
            {
                crabSettings.MaxOnGrid = inGame.ArisingModel.MaxOnGrid;
                crabSettings.GenerationVariants = inGame.ArisingModel.Intervals;
            }
        }
        
        public void ExportLevel(LvlModel current)
        {
            // A null level is ignored and nothing is exported.
            if (current == null)
                return;
            
            current.InGame = GetCurrentInGame();
            // IsBoss lives on the level, not on InGameModel, so it is copied separately from the
            // built model.
            current.IsBoss = inGameSettings.IsBoss;
        }
        
        public InGameModel GetCurrentInGame()
        {
            return inGameModelBuilder.Build();
        }

        private void InitGrid(InGameModel inGame)
        {
            grid.Init(inGame.GridWidth, inGame.GridHeight);

            // Layers for each position are drawn in this order: the gravity brush, then every cell
            // in CellStack order, then every block in BlockStack order.
            foreach (var cellPosModel in inGame.CellPositionModels)
            {
                var pos = grid[cellPosModel.Column, cellPosModel.Row];

                if (cellPosModel.SectorIDs !=null)
                    pos.AddToSectors(cellPosModel.SectorIDs);                

                // The gravity brush is looked up by its model alone, with null type and view.
                var model = new GravityCellModel() {gravitydir = (CellPosition.GravityDir) cellPosModel.GravityDir};
                var brush = brushSelector.GetBrush(null, null, model);
                if (brush != null)
                    brush.Draw(pos, null);
                else
                {
                    Debug.Log("No brush for cell");
                }
                
                foreach (var cellId in cellPosModel.CellStack)
                {
                    var cellModel = inGame.GetModelById<CellModel>(cellId);
                    if(cellModel as BearCellModel != null)
                        Debug.Log($"Drawing bear at r: {cellPosModel.Row} c: {cellPosModel.Column}");
                    // Cells are matched to brushes by their Type and View; if no brush matches,
                    // the cell is logged and skipped.
                    brush = brushSelector.GetBrush(cellModel.Type, cellModel.View, cellModel);
                    if (brush != null)
                        brush.Draw(pos,cellModel);
                    else
                    {
                        Debug.Log("No brush for cell");
                    }
                }
                
                foreach (var blockId in cellPosModel.BlockStack)
                {
                    var blockModel = inGame.GetModelById<BlockModel>(blockId);
                    // The block is deep-copied through a typed JSON round trip. TuneModel and the
                    // brush therefore work on a new object, not on the instance held in inGame's
                    // bank.
                    var copyModel = Assets.Scripts.Utils.MVVMUtils.BaseModel.FromTypedJson(blockModel.ToJson(true)) as BlockModel;
                    Brush blockBrush = null;

                    // Surprise blocks are matched to brushes by LifeCount instead of type and
                    // view. When several brushes match, the last one wins; when none match, the
                    // block is logged as having no brush.
                    if (copyModel is SupriseBlockModel)
                    {
                        var brushes = brushSelector.GetBrushes(typeof(SupriseBlockModel));
                        foreach (var b in brushes)
                        {
                            if ((b.GetModel() as BlockModel).LifeCount == copyModel.LifeCount)
                            {
                                blockBrush = b;
                            }
                        }
                    }
                    else
                    {
                        blockBrush = brushSelector.GetBrush(copyModel.Type, copyModel.View, copyModel);    
                    }

                    // Tuning runs before Draw, so the brush gets the surprise block's derived
                    // lists already filled.
                    TuneModel(copyModel,inGame);

                    if (blockBrush != null)
                        blockBrush.Draw(pos,copyModel);
                    else
                    {
                        Debug.Log("No brush for block");
                    }
                }
            }
        }

        private void TuneModel(BlockModel model, InGameModel inGame)
        {
            var sbm = model as SupriseBlockModel;
            if(sbm!=null)
            {
                // The probability lists are copied from the model's own arrays.
                sbm.countProbs = new List<float>(sbm.countProbabilities);
                sbm.viewProbs = new List<float>(sbm.spawnProbabilities);
                sbm.views = new List<string>();
                // Each view is resolved from spawningBlocks in order, so views[i] belongs to
                // spawningBlocks[i]. An id missing from the bank would make bm null here.
                for (int i = 0; i < sbm.spawningBlocks.Length; i++)
                {
                    var bm = inGame.GetModelById<BlockModel>(sbm.spawningBlocks[i]);
                    sbm.views.Add(bm.View);
                }
            }
        }

        private void InitInGameSettings(LvlModel level)
        {
            inGameSettings.IsBoss = level.IsBoss;
            InitInGameSettings(level.InGame);
        }

        private void InitInGameSettings(InGameModel inGame)
        {
            //Сначала нужно проинициализировать настройки генерации, т.к. дефолтных настроек быть уже не может
            inGameSettings.genSettings = new GenerationSettings(inGame);

            // TntMoves comes from the first TNT block in the block bank, or 12 if the bank has
            // none.
            var tntBlock = inGame.BlockBank.OfType<TntBlockModel>().FirstOrDefault();
            if (tntBlock != null)
                inGameSettings.TntMoves = tntBlock.StepCount;
            else
                inGameSettings.TntMoves = 12;

            // These star scores are defaults, used when the level has no score win condition.
            inGameSettings.ScoreOn1Star = 1000;
            inGameSettings.ScoreOn2Star = 2000;
            inGameSettings.ScoreOn3Star = 3000;
            
            // Score targets are sorted ascending and the lowest three fill the stars; missing
            // stars are filled in steps of 1000. Example: [5000] gives 5000/6000/7000. [8000,
            // 3000] gives 3000/8000/9000. [1000, 4000, 2000, 9000] gives 1000/2000/4000, and 9000
            // is ignored.
            var scoreWinConditions = inGame.WinConditionModels
                .OfType<ScoreWinConditionModel>()
                .OrderBy(wc => wc.TargetScore)
                .ToList();

            if (scoreWinConditions.Count > 0)
            {
                inGameSettings.ScoreOn1Star = scoreWinConditions[0].TargetScore;
                inGameSettings.ScoreOn2Star = inGameSettings.ScoreOn1Star + 1000;
                inGameSettings.ScoreOn3Star = inGameSettings.ScoreOn1Star + 2000;
            }

            if (scoreWinConditions.Count > 1)
            {
                inGameSettings.ScoreOn2Star = scoreWinConditions[1].TargetScore;
                inGameSettings.ScoreOn3Star = inGameSettings.ScoreOn2Star + 1000;
            }

            if (scoreWinConditions.Count > 2)
            {
                inGameSettings.ScoreOn3Star = scoreWinConditions[2].TargetScore;
            }

            var stepsInGameResource = inGame.GameResourceModels.OfType<StepsInGameResourceModel>().FirstOrDefault();
            var timesInGameResource = inGame.GameResourceModels.OfType<TimesInGameResourceModel>().FirstOrDefault();

            // If a level has both resources, move steps win over time. With neither, it defaults
            // to 20 moves.
            if (stepsInGameResource != null)
            {
                inGameSettings.IsMoves = true;
                inGameSettings.ResourceAmount = stepsInGameResource.StepCount;
            }
            else if (timesInGameResource != null)
            {
                inGameSettings.IsMoves = false;
                inGameSettings.ResourceAmount = timesInGameResource.Times;
            }
            else
            {
                inGameSettings.IsMoves = true;
                inGameSettings.ResourceAmount = 20;
            }

            inGameSettings.IsAdaptivityEnabled = inGame.IsAdaptivityEnabled;
            inGameSettings.IsNight = inGame._NightModeOn;
            inGameSettings.WindAnimation = inGame.WindAnimation;
            inGameSettings.DisableFlyThroughHoles = inGame.DisableFlyThroughHoles;
            inGameSettings.DifficultLevel = inGame.DifficultLevel;
            inGameSettings.AmuletAmount = inGame.AccumulatableBoostAmount;
            // The queues are cloned, so editing them in the settings does not change the loaded
            // model's queues.
            inGameSettings.queues = (GenerationQueuesModel)inGame.Queues.Clone();
            inGameSettings.MakeMarkers(inGame.CellPositionModels, inGame.CellBank, inGame.SpawnCellPositions);
        }

        private void InitTargets(InGameModel inGame)
        {
            targetSelector.DeleteAllTargets();


            // ToDictionary throws if two bank cells share an Id, and the lookup below throws if a
            // target id is not in the bank.
            var cellsDict = inGame.CellBank.ToDictionary(cellModel => cellModel.Id, cellModel => cellModel);

            var cellWinConditions = inGame.WinConditionModels.OfType<CellWinConditionModel>();
            foreach (var cellWinCondition in cellWinConditions)
            {
                var viewsForTargets = new List<string>();
                foreach (var cell in cellWinCondition.TargetCells)
                {
                    var cellModel = cellsDict[cell];
                    // Entries with no view are skipped, so a target can end up with fewer views
                    // than the condition lists ids.
                    if (cellModel != null && !string.IsNullOrEmpty(cellModel.View))
                    {
                        viewsForTargets.Add(cellModel.View);
                    }
                }

                // Each cell win condition becomes one target, carrying its count and progress
                // range.
                targetSelector.AddTarget(viewsForTargets.ToArray(), cellWinCondition.TargetCellCount,
                    cellWinCondition.MinTargetProgress, cellWinCondition.MaxTargetProgress);
            }

            // Blocks follow the same rules as cells: duplicate ids or unknown target ids throw.
            var blocksDict = inGame.BlockBank.ToDictionary(blockModel => blockModel.Id, blockModel => blockModel);

            var blockWinConditions = inGame.WinConditionModels.OfType<BlockWinConditionModel>();
            foreach (var blockWinCondition in blockWinConditions)
            {
                var viewsForTargets = new List<string>();
                foreach (var block in blockWinCondition.TargetBlocks)
                {
                    var blockModel = blocksDict[block];
                    if (blockModel != null && !string.IsNullOrEmpty(blockModel.View))
                    {
                        viewsForTargets.Add(blockModel.View);
                    }
                }

                targetSelector.AddTarget(viewsForTargets.ToArray(), blockWinCondition.TargetBlockCount,
                    blockWinCondition.MinTargetProgress, blockWinCondition.MaxTargetProgress);
            }

            // The tunnel target flag is true exactly when at least one tunnel win condition
            // exists; ToList never returns null.
            var tunnelWinConditions = inGame.WinConditionModels.OfType<TunnelWinConditionModel>().ToList();
            if (tunnelWinConditions != null && tunnelWinConditions.Count > 0)
            {
                tunnelEditor.TunnelTarget = true;
            }
            else
            {
                tunnelEditor.TunnelTarget = false;
            }
        }

        private void InitHints(InGameModel inGame)
        {
            hintSelector.DeleteAllHints();

            foreach (var hint in inGame.Hints)
            {
                var visibleCellPositions = new List<CellPositionLayout>();
                // The column and row arrays are read in parallel by index, and positions the grid
                // returns as null are dropped.
                for (var i = 0; i < hint.InGameUIMaskModel.cellPosColumns.Length; i++)
                {
                    var pos = grid[hint.InGameUIMaskModel.cellPosColumns[i], hint.InGameUIMaskModel.cellPosRows[i]];
                    if (pos != null)
                    {
                        visibleCellPositions.Add(pos);
                    }
                }

                var unlockedCellPositions = new List<CellPositionLayout>();
                // Unlocked positions use the same parallel column and row lists, filtered the same
                // way.
                for (var i = 0; i < hint.UnlockedCellPosColumns.Count; i++)
                {
                    var pos = grid[hint.UnlockedCellPosColumns[i], hint.UnlockedCellPosRows[i]];
                    if (pos != null)
                    {
                        unlockedCellPositions.Add(pos);
                    }
                }

                // One hint is added per model, with the visible boost indexes copied into a list.
                hintSelector.AddHint(hint.MoveNumber, visibleCellPositions, unlockedCellPositions,
                    hint.InGameUIMaskModel.visibleBoostIndexes.ToList(), hint.HintMessage, hint.ShowNextButton);
            }
        }

        private void InitEvents(InGameModel inGame)
        {
            eventSelector.DeleteAllEvents();
            // Events are re-added in model order after the selector is cleared.
            foreach (var ev in inGame.Events)
            {
                eventSelector.AddEvent(ev.MoveNumber, ev.Row, ev.Column, ev.Type);
            }
        }

        private void InitTunnel(InGameModel inGame)
        {
            // The tunnel and bear area models are handed over by reference, not copied.
            tunnelEditor.Tunnel = inGame.Tunnel;
        }

        private void InitBearAreas(InGameModel inGame)
        {
            bearsEditor.BearAreaModels = inGame.BearAreas;
        }

        private void InitConveyers(InGameModel inGame)
        {
            for (int i = 0; i < inGame.Conveyers.Count; i++)
            {
                // Each scene conveyer at index i takes a new list holding the chain of level
                // conveyer i, then fills its cell grid from that conveyer model.
                var conveyerModel = (InGameConveyerModel) conveyerModels[i]._baseModel;
                conveyerModel.conveyerChain = new List<InGameConveyerModel.RowColPair>(inGame.Conveyers[i].conveyerChain);
                conveyerModels[i].GetComponent<ConveyerCellsGridFiller>().FillGrid(inGame.Conveyers[i]);
            }
        }
    }
}
