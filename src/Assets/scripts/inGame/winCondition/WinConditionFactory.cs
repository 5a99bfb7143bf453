namespace Assets.scripts.inGame.blockOnFieldViews.winConditions
{
    public class WinConditionFactory : UnityEngine.MonoBehaviour {}
}
