namespace Assets.Scripts.inGame.winCondition.scoresOnStars
{
    public class WinConditionScoresOnStars : WinCondition {}
}
