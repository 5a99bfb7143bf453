/*
 * Block that regains one life per grid-modifying step in which it took no damage, up to its
 * model's LifeCount. onDamage marks the block as hit, and onFinishStepEvent grows it or clears the
 * mark. The check runs only while the game result is undecided.
 */
using Assets.scripts.inGame;
using UnityEngine;

//Черепаха увеличивается в размерах каждый ход, если не был поврежден.  
public class TurtleBlock : Block
{
    TurtleBlockModel _turtleBlockModel;
    bool _isDamaged;
    /// <summary>
    /// Resolved from the scene on every access.
    /// </summary>
    public Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController _inGameCycleController => (Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController));

    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        _turtleBlockModel = (TurtleBlockModel)blockModel;
    }

    protected override void onDamage(bool makeCarpet = false)
    {
        // Any hit blocks growth until the next grid-modifying step clears the flag.
        _isDamaged = true;
        base.onDamage(false);
    }

    protected virtual void onFinishStepEvent()
    {
        if(_inGameCycleController.CurrentGameResult == Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult.unknown)
        {
            if (_inGameCycleController.LastUserInterventionType == Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.UserIntervention.gridModification)
            {
                // With LifeCount 3 and lifeCount 1, two undamaged grid-modifying steps bring it to
                // 3, and it stays there.
                if (!_isDamaged && lifeCount < _turtleBlockModel.LifeCount)
                {
                    lifeCount++;
                }
                // The flag is cleared only on grid-modifying steps while the game is undecided, so
                // a hit carries over other steps.
                _isDamaged = false;
            }
        }
    }
}
