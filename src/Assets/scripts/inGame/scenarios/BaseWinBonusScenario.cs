namespace Assets.Scripts.inGame.scenarios
{
    public class BaseWinBonusScenario : BaseWinScenario {}
}
