/*
 * Reports a swap as a combo when the scene's BaseShuffleComboFactoryController finds a selector
 * for the pair. The controller is fetched in Start, so any search made before then returns null.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.shuffle;
using Assets.scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using UnityEngine;

namespace Assets.scripts.inGame.grid.GridDataProviders
{
    public class ComboShuffleSearchStrategy : BaseShuffleSearchStrategy
    {
        protected BaseShuffleComboFactoryController shuffleComboFactoryController;

        public override ShuffleDescription SearchShuffle(InGame.GridSector sector, CellPosition sourceCell, CellPosition targetCell)
        {
            if (shuffleComboFactoryController == null)
                return null;

            AbstractShuffleComboSelector comboSelector = shuffleComboFactoryController.ValidateCombo(sourceCell, targetCell);

            if (comboSelector != null)
            {
                // The description carries a null chain and the flag true, and has the matching
                // selector of highest priority attached.
                return new ShuffleDescription(sourceCell, targetCell, null, true) {ComboSelector = comboSelector};
            }

            return null;
        }

        private void Start()
        {
            shuffleComboFactoryController = SceneComponentProvider.GetComponent(typeof(BaseShuffleComboFactoryController)) as BaseShuffleComboFactoryController;
        }
    }
}
