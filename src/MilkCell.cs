/*
 * Counts the steps in which a new block was placed into this cell. After each grid-modifying step
 * while the game is undecided, it damages the cell's undecorated block with DamageType.Elements
 * when that count is even and the block's model id is in the required set. The required ids are
 * built lazily from the bank, using the listed model providers and comparison masks.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Modules.utils.singletone;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame;

public class MilkCell : Cell {

    public List<BlockModelProvider> _requireBlockModels;
    public List<BlockModelComparsionMaskProvider> _requireBlockModelMasks;
    public ModelBankProvider _blockModelBankProvider;

    private int counter;
    /// <summary>
    /// Limits counting to once per step; cleared at the end of each grid-modifying step.
    /// </summary>
    private bool counterUpInThisStep;
    private HashSet<int> _requireBlockModelsId;

    public AbstractInGameCycleController _inGameCycleController {
        get {
            return SceneComponentProvider.GetComponent( typeof( ShuffleInGameCycleController ) ) as ShuffleInGameCycleController;
        }
    }

    private HashSet<int> requireBlockModelsId {
        get {
            if ( _requireBlockModelsId == null ) {
                // Built once; with no BlockModelBank the set stays empty, so no block here is ever
                // damaged.
                updateRequireBlockModelsIdSet();
            }
            return _requireBlockModelsId;
        }
    }

    public override Block SetBlock( Block b, float? animDuration, bool? rightTween = null ) {
        Block _blockStay = base.SetBlock( b, animDuration );
        // Counts only when a non-null block is passed and base returns a different block. Example:
        // counter starts at 0, so a matching block is damaged after the first step; one counted
        // step makes it 1 and skips damage, and a second makes it 2, so damage resumes.
        if ( !counterUpInThisStep && b != null && _blockStay != b ) {
            counterUpInThisStep = true;
            counter++;
        }
        return _blockStay;
    }

    protected override void OnDisable() {
        _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
        base.OnDisable();
    }

    private void updateRequireBlockModelsIdSet() {
        BlockModelBank blockModelBank = _blockModelBankProvider.modelBank as BlockModelBank;
        if ( blockModelBank != null ) {
            _requireBlockModelsId = new HashSet<int>( blockModelBank.getBlockModelsId( _requireBlockModels, _requireBlockModelMasks ) );
        } else {
            _requireBlockModelsId = new HashSet<int>();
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

        counterUpInThisStep = false;
        if ( counter % 2 == 0 && block != null &&
            block != null && block.decoratedBlock == null && requireBlockModelsId.Contains( block.blockModel.Id ) ) {
            block.damage( DamageType.Elements );
        }
    }
}
