namespace Assets.Scripts.inGame.scenarios
{
    public class BaseLoseBonusScenario : BaseLoseScenario {}
}
