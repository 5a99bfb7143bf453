/*
 * Adds a name label to the block view. The name is localized from "get_target_" plus the first
 * target block's View key, and the count comes from the base class.
 */
using Lobby;
using UnityEngine;

public class WinConditionViewGetSomeBlockWithLabel : Assets.scripts.lobby.popups.winConditionsViewFactory.WinConditionViewGetSomeBlock
{
    [SerializeField] private UILabel nameLabel;


    public override void SetWinCondition(WinCondition wc)
    {
        base.SetWinCondition(wc);

        WinConditionGetSomeBlock winCondition = wc as WinConditionGetSomeBlock;

        nameLabel.text = Localization.Get("get_target_" + winCondition.TargetBlocks[0].View);
    }
}
