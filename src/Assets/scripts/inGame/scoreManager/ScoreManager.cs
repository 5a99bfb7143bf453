namespace Assets.Scripts.inGame.scoreManager
{
    public class ScoreManager : UnityEngine.MonoBehaviour {}
}
