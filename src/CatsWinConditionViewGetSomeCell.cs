/*
 * Shows a cell-collection win condition as a colored count, targetCellCount minus cCellCount over
 * the target, with checkmark toggling.
 */
using UnityEngine;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using System;

public class CatsWinConditionViewGetSomeCell : WinConditionViewGetSomeCell
{
    public string unDoneColorString = "f24814";
    public string doneColorString = "6cd324";

    public override void SetWinCondition(WinCondition wc)
    {
        base.SetWinCondition(wc);
        // The as-cast result is used unchecked, so wc must be a WinConditionGetSomeCell.
        WinConditionGetSomeCell wcCell = wc as WinConditionGetSomeCell;

        int targetCellCount = wcCell.targetCellCount;

        // The label is green-coded only at zero: a target of 8 with cCellCount 2 gives
        // "[c][f24814]6[-][/c]/8".
        if (wcCell.cCellCount == 0)
        {
            countLabel.text = @"[c][" + doneColorString + "]" + ((targetCellCount- wcCell.cCellCount).ToString() + @"[-][/c]/" + Convert.ToString(targetCellCount));
        }
        else
        {
            countLabel.text = @"[c][" + unDoneColorString + "]" + ((targetCellCount - wcCell.cCellCount).ToString() + @"[-][/c]/" + Convert.ToString(targetCellCount));
        }
    }

    public override void markAsCompleted()
    {
        countLabel.gameObject.SetActive(true);
        completeChecker.SetActive(true);
        failChecker.SetActive(false);
        if (SoundOnComplete != null)
            SoundOnComplete.Play();
    }

    /// <summary>
    /// Keeps the label visible and shows the fail checker instead of the complete one. No sound
    /// plays here.
    /// </summary>
    public override void markAsUncompleted()
    {
        countLabel.gameObject.SetActive(true);
        failChecker.SetActive(true);
        completeChecker.SetActive(false);
    }
}
