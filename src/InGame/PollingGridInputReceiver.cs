namespace InGame
{
    public class PollingGridInputReceiver : UnityEngine.MonoBehaviour {}
}
