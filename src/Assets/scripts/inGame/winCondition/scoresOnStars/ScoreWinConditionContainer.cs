namespace Assets.Scripts.inGame.winCondition.scoresOnStars
{
    public class ScoreWinConditionContainer : UnityEngine.MonoBehaviour {}
}
