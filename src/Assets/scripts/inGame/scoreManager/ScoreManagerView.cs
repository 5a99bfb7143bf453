namespace Assets.Scripts.inGame.scoreManager
{
    public class ScoreManagerView : UnityEngine.MonoBehaviour {}
}
