public class LoseScenario : UnityEngine.MonoBehaviour {}
