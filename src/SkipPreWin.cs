/*
 * Shows a skip button during the pre-win phase. When it is pressed, the script works out the coin
 * reward that the rest of the pre-win would have produced, stores it in PreWinCoinContainer, and
 * moves straight to the win. It subscribes to the cycle controller's result changes in Awake and
 * hides the button on a win.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;

public class SkipPreWin : MonoBehaviour {
    [SerializeField]
    private GameObject SkipButton;

    private BaseInGameCycleController inGameCycleController;

    /// <summary>
    /// Coins added for each remaining block, keyed by the block model's View string. Views not
    /// listed here add nothing.
    /// </summary>
    private Dictionary<string, int> blockViewiewToCoins;

    public SkipPreWin()
    {
        this.blockViewiewToCoins = new Dictionary<string, int> { {"fireworkBlockView", 1},
                                                                {"bigBombBlockView", 2},
                                                                {"multicolorBlock", 3},
                                                                {"tntBombBlockView", 4},
                                                                {"bigTntBombBlockView", 5} };
    }

    // Use this for initialization
    void Awake () {
        // The as-cast result is used immediately, so a BaseInGameCycleController must exist in the
        // scene.
        inGameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
        inGameCycleController.CurrentGameResultChangeEventHandler += onCurrentGameResultChangeEvent;
    }

    protected void onCurrentGameResultChangeEvent(
         AbstractInGameCycleController.GameResult prevGameResult, AbstractInGameCycleController.GameResult currentGameResult)
    {
        // A win hides the button. Only a preWin result with pre-win enabled shows it, and any
        // other result leaves it unchanged.
        if (currentGameResult == AbstractInGameCycleController.GameResult.win)
        {
            SkipButton.SetActive(false);
        }

        if (currentGameResult != AbstractInGameCycleController.GameResult.preWin)
            return;
        if (!inGameCycleController.IsPreWinEnabled)
            return;
            
        SkipButton.SetActive(true);
    }

    public void OnSkipButtonClick()
    {
        // RewardCount reads the current resources and grid, so it runs before WinToWin.
        RewardCount();
        inGameCycleController.WinToWin();
        SkipButton.SetActive(false);
    }

    /// <summary>
    /// Remaining steps come from the last time-type resource if there is one, otherwise from
    /// CalcPreWinSteps. About one step in 3.5 counts double: 14 steps give 4 booster steps and 10
    /// explosions, so boosterReward is 18; adding 18/10 = 1 brings the bonus over the base to 19.
    /// </summary>
    private void RewardCount() {
        int remainingSteps;
        InGameResource timesInGameResource = null;
        for (int index = inGameCycleController.CurrentInGameResources.Count - 1; index >= 0; index-- )
        {
            InGameResource inGameResource = inGameCycleController.CurrentInGameResources[index];
            if (!(inGameResource.inGameResorceModel is TimesInGameResourceModel))
                continue;
            timesInGameResource = inGameResource;
            break;
        }
        if (timesInGameResource != null)
        {
            TimesInGameResourceModel inGameResorceTimes = (TimesInGameResourceModel)timesInGameResource.inGameResorceModel;
            float progress = ((CatsInGameResourceTime)timesInGameResource).ResourceProgress;
            // The product is truncated before the integer division by 5: Times 60 with progress
            // 0.5 gives 6. The resource must be a CatsInGameResourceTime.
            remainingSteps = (int)(inGameResorceTimes.Times * progress) / 5;
        }
        else
            remainingSteps = inGameCycleController.CalcPreWinSteps();

        int boosterSteps = (int)(remainingSteps / 3.5F);
        int boostersExplosions = remainingSteps - boosterSteps;
        int reward = inGameCycleController.BaseLevelReward;
        int boosterReward = boostersExplosions + boosterSteps * 2;
        reward += boosterReward;
        reward += (boosterReward / 10);

        // Goes over the current sector's cells and adds the coin value of each listed block. Empty
        // cells are skipped.
        List<CellPosition> cells = inGameCycleController.Grid.currentSector.allCellPositionList;
        for (int cellIndex = cells.Count - 1; cellIndex >= 0; cellIndex--)
        {
            CellPosition cell = cells[cellIndex];
            if (cell == null || cell.cell == null || cell.cell.block == null)
                continue;

            int coinsForBlock;

            if(blockViewiewToCoins.TryGetValue(cell.cell.block.blockModel.View, out coinsForBlock))
            {
                reward += coinsForBlock;
            }

        }

        // The total is stored and marked frozen.
        PreWinCoinContainer.Result = reward;
        PreWinCoinContainer.FrozenResult = true;

    }
}
