/*
 * After each player step that changed the grid while the game is undecided, swaps a recognised
 * colour block in this cell for a block of a different, randomly chosen listed colour. The new
 * block takes the cell at once but is parked off-screen, and the old block stays visible until a
 * delayed flip destroys it and moves the new one into place. Listed colours are matched by model
 * and turned lazily into bank ids for the random choice, and SpecialAction1EventHandler is raised
 * after each swap.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.inGame.gridElement.cells.behaviours {
    public class HoneyCell : Cell {
        /// <summary>
        /// Seconds between a swap and its visible flip, passed to DelayedCall.
        /// </summary>
        public float _flopColorBlockViewsDelay = 0.75f;

        public InGameGrid _grid;
        public List<BlockModelProvider> _colorBlockModels;
        public ModelBankProvider _blockModelBankProvider;
        public BlockFactoryController _bFactory;

        /// <summary>
        /// Block removed by the last swap; while it is non-null a flip is still pending, and every
        /// path that ends the flip destroys it and clears this field.
        /// </summary>
        private Block oldColorBlock;
        private List<int> _colorBlockModelsId;
        /// <summary>
        /// Looked up again on every access; it is null when the scene provider does not return a
        /// ShuffleInGameCycleController.
        /// </summary>
        public AbstractInGameCycleController _inGameCycleController {
            get {
                return SceneComponentProvider.GetComponent( typeof( ShuffleInGameCycleController ) ) as ShuffleInGameCycleController;
            }
        }
        private List<int> colorBlockModelsId {
            get {
                // The list is allocated before filling because updateColorBlockModelsIdSet appends
                // into it; once allocated it is never rebuilt, so if the bank was unavailable it
                // stays empty.
                if ( _colorBlockModelsId == null ) {
                    _colorBlockModelsId = new List<int>();
                    updateColorBlockModelsIdSet();
                }
                return _colorBlockModelsId;
            }
        }

        public override event Action<Cell> SpecialAction1EventHandler;

        protected override void OnDisable() {
            if ( _inGameCycleController != null ) {
                _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
            }
            // Cancels a pending flip and destroys the retained block so neither outlives the
            // disabled cell.
            CoroutineRunner.Instance.CancelDelayedCall( flipColorBlockViews );
            if ( oldColorBlock != null ) {
                oldColorBlock.destroySelf( true );
                oldColorBlock = null;
            }
            base.OnDisable();
        }

        private void updateColorBlockModelsIdSet() {
            BlockModelBank blockModelBank = _blockModelBankProvider.modelBank as BlockModelBank;
            if ( blockModelBank != null ) {
                _colorBlockModels.ForEach( ( BlockModelProvider blockModelPr ) => {
                    int _blockModelId = blockModelBank.getModelId( blockModelPr.GetModel( typeof( BlockModel ) ) as BlockModel );
                    // Negative ids are skipped, so a colour the bank does not know is never
                    // chosen.
                    if ( _blockModelId >= 0 ) {
                        _colorBlockModelsId.Add( _blockModelId );
                    }
                } );
            }
        }

        private void Start() {
            _inGameCycleController.FinishStepEvent += OnFinishStepEvent;
        }

        private void OnFinishStepEvent( AbstractInGameCycleController.UserIntervention intervention ) {
            if ( _inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown ) {
                return;
            }
            if ( intervention != AbstractInGameCycleController.UserIntervention.gridModification ) {
                return;
            }
            // Only a bare block can be swapped; an empty cell or a decorated block ends the
            // handler here.
            if ( block == null ||
                block.decoratedBlock != null ) {
                return;
            }
            // A block counts as a colour block only if its model Equals one of the listed provider
            // models.
            bool isNotColorBlock = true;
            for ( int i = 0; i < _colorBlockModels.Count; i++ ) {
                BlockModelProvider _cColorBlockModelPr = _colorBlockModels[i];
                if ( block.blockModel.Equals( _cColorBlockModelPr.GetModel( typeof( BlockModel ) ) as BlockModel ) ) {
                    isNotColorBlock = false;
                    break;
                }
            }
            if ( isNotColorBlock ) {
                return;
            }
            BlockModel cOtherColorBlock = getOtherColorBlock( block.blockModel );
            if ( cOtherColorBlock == null ) {
                return;
            }
            if ( cellPosition == null ||
                cellPosition.IsLock ||
                cellPosition.cell == null ) {
                return;
            }
            // A flip still pending from an earlier step is finished now, before its old block is replaced.
            if ( oldColorBlock != null ) {
                CoroutineRunner.Instance.CancelDelayedCall( flipColorBlockViews );
                flipColorBlockViews();
            }
            // The old block stays on screen while the new block takes the cell's slot but sits at
            // x = -1000 until flipColorBlockViews brings it back.
            oldColorBlock = block;
            Block _nblock = _bFactory.createBlock( cOtherColorBlock );
            cellPosition.cell.SetBlock( _nblock, null );
            _nblock.transform.position = new Vector3( -1000f, 0f, 0f );
            CoroutineRunner.Instance.DelayedCall( flipColorBlockViews, _flopColorBlockViewsDelay );
            if ( SpecialAction1EventHandler != null ) {
                SpecialAction1EventHandler( this );
            }
        }

        /// <summary>
        /// Removes the current colour, then picks uniformly from the rest; with only one listed
        /// colour the list is empty and null is returned.
        /// </summary>
        private BlockModel getOtherColorBlock( BlockModel cColorBlockModel ) {
            // Example: ids [4, 7, 9] with current id 7 leave [4, 9]; Random.Range(0, 2) excludes
            // 2, so the index is 0 or 1.
            var _availColorsId = new List<int>( colorBlockModelsId );
            _availColorsId.Remove( cColorBlockModel.Id );
            BlockModelBank blockModelBank = _blockModelBankProvider.modelBank as BlockModelBank;
            if ( blockModelBank != null && _availColorsId.Count > 0 ) {
                return blockModelBank.getModelById( _availColorsId[ UnityEngine.Random.Range( 0, _availColorsId.Count ) ] ) as BlockModel;
            }
            return null;
        }

        /// <summary>
        /// Both callers reach it only with oldColorBlock set; localPosition zero returns the new
        /// block from its off-screen spot to its parent's origin.
        /// </summary>
        private void flipColorBlockViews() {
            oldColorBlock.destroySelf( true );
            oldColorBlock = null;
            if ( block != null ) {
                block.transform.localPosition = Vector3.zero;
            }
        }

    }

}
