/*
 * Adds a name label to the cell view, localized from "get_target_" plus the first target cell's
 * View key; the count comes from the base class.
 */
using Assets.Scripts.inGame.winCondition.getSomeCell;
using UnityEngine;

public class WinConditionViewGetSomeCellWithLabel : WinConditionViewGetSomeCell
{
    [SerializeField] private UILabel nameLabel;


    public override void SetWinCondition(WinCondition wc)
    {
        base.SetWinCondition(wc);

        WinConditionGetSomeCell winCondition = wc as WinConditionGetSomeCell;

        nameLabel.text = Localization.Get("get_target_" + winCondition.TargetCells[0].View);
    }
}
