/*
 * Shows a block-collection win condition as a colored count label, remaining blocks over the
 * target, and switches between the complete and fail checkmarks.
 */
using UnityEngine;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using System;

public class CatsWinConditionViewGetSomeBlock : WinConditionViewGetSomeBlock {

    
    public string unDoneColorString = "f24814";
    public string doneColorString = "6cd324";

    public override void SetWinCondition(WinCondition wc)
    {
        base.SetWinCondition(wc);
        // wc must be a WinConditionGetSomeBlock, because the result of the as-cast is used without
        // a null check.
        WinConditionGetSomeBlock wcStar = wc as WinConditionGetSomeBlock;

        int targetBlockCount = wcStar.targetBlockCount;

        // Uses the done color only when cBlockCount is zero. The text is NGUI color markup: a
        // target of 10 with cBlockCount 3 gives "[c][f24814]7[-][/c]/10".
        if (wcStar.cBlockCount == 0)
        {
            countLabel.text = @"[c][" + doneColorString + "]" + ((targetBlockCount - wcStar.cBlockCount).ToString() + @"[-][/c]/" + Convert.ToString(targetBlockCount));
        }
        else
        {
            countLabel.text = @"[c][" + unDoneColorString + "]" + ((targetBlockCount - wcStar.cBlockCount).ToString() + @"[-][/c]/" + Convert.ToString(targetBlockCount));
        }
    }

    /// <summary>
    /// Shows the label and swaps the fail checker for the complete one. The sound plays only if one
    /// is assigned.
    /// </summary>
    public override void markAsCompleted()
    {
        countLabel.gameObject.SetActive(true);
        completeChecker.SetActive(true);
        failChecker.SetActive(false);
        if (SoundOnComplete != null)
            SoundOnComplete.Play();
    }

    public override void markAsUncompleted()
    {
        countLabel.gameObject.SetActive(true);
        failChecker.SetActive(true);
        completeChecker.SetActive(false);
    }
}
