/*
 * Score-per-star view adds nothing; it only passes the model to the base.
 */
using Assets.scripts.inGame;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Lobby;

public class WinConditionViewScoresOnStar : WinConditionView
{
    public override void setWinConditionModel(WinConditionModel wcModel)
    {
        base.setWinConditionModel(wcModel);
    }
}
