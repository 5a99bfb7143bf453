using Assets.scripts.lobby.popups.winConditionsViewFactory;
using UnityEngine;

namespace Assets.Scripts.inGame.scenarios
{
    /// <summary>
    /// The win flow of a bonus level; its popup shows the level's targets with the factory set here,
    /// and a bonus level won before gives no reward again.
    /// </summary>
    public class BaseWinBonusScenario : BaseWinScenario
    {
        [SerializeField] protected WinConditionViewFactoryController _wcViewFactoyrController;

        /// <summary>
        /// Set when the bonus level had been completed before this win.
        /// </summary>
        protected bool isBonusLvlAlreadyCompleted;

        protected override void onWin()
        {
            LvlModel lvl = inGameCycleController.CurrentLvl;
            isBonusLvlAlreadyCompleted = lvl.lvlUD != null && lvl.lvlUD.isComplete;
            base.onWin();
        }
    }
}
