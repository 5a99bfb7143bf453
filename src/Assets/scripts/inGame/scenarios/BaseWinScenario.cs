namespace Assets.Scripts.inGame.scenarios
{
    public class BaseWinScenario : WinScenario {}
}
