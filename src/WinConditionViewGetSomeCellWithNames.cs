/*
 * Writes the collect label from a template filled with the target cell count and a localized cell
 * name. When the name holds three ';'-separated forms, one is chosen from the last digit and the
 * tens value. With fewer than three forms, the whole localized string is used.
 */
using System;
using Assets.Scripts.inGame.winCondition.getSomeCell;

public class WinConditionViewGetSomeCellWithNames : WinConditionViewGetSomeCell
{
    public override void SetWinCondition(WinCondition wc)
    {
        base.SetWinCondition(wc);
        WinConditionGetSomeCell winCondition = wc as WinConditionGetSomeCell;

        int targetBlockCount = winCondition.targetCellCount;
        string unlockBlockCountTemplate = Localization.Get("wc_collect_template");

        // The as-cast gives null for a non-cell condition, and reading its members then throws.
        string blockName = Localization.Get(winCondition.TargetCells[0].View);

        var arrBlockName = blockName.Split(';');

        if (arrBlockName.Length > 2)
        {
            // Example: 21 has last digit 1 and tens 2, giving form 0; 3 gives form 1; 12 has tens
            // 1, giving form 2; 25 gives form 2.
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
