using System;
using Lobby;
using UnityEngine;

/// <summary>
/// Writes the count and a grammatically matching block name into the "wc_collect_template" text.
/// </summary>
public class WinConditionViewGetSomeBlockWithNames : Assets.scripts.lobby.popups.winConditionsViewFactory.WinConditionViewGetSomeBlock
{
    public override void SetWinCondition(WinCondition wc)
    {
        base.SetWinCondition(wc);
        WinConditionGetSomeBlock winCondition = wc as WinConditionGetSomeBlock;

        int targetBlockCount = winCondition.targetBlockCount;
        string unlockBlockCountTemplate = Localization.Get("wc_collect_template");

        string blockName = Localization.Get(winCondition.TargetBlocks[0].View);

        // A name holding at least three ';'-separated forms is picked by count; other names are
        // used as they are.
        var arrBlockName = blockName.Split(';');

        if (arrBlockName.Length > 2)
        {
            // tens is the count divided by 10, so the "teens" test only works below 100; 11 gives tens
            // = 1 and the third form, 21 gives the first form, 3 the second, 7 the third.
            int lastDigit = targetBlockCount % 10;
            int tens = targetBlockCount / 10;

            if (lastDigit == 1 && tens != 1)
            {
                blockName = arrBlockName[0];
            }
            else if (lastDigit < 5 && tens != 1)
            {
                blockName = arrBlockName[1];
            }
            else
            {
                blockName = arrBlockName[2];
            }
        }

        countLabel.text = string.Format(unlockBlockCountTemplate, Convert.ToString(targetBlockCount), blockName);
    }
}
