namespace Assets.scripts.inGame
{
    public class StartScenario : UnityEngine.MonoBehaviour {}
}
