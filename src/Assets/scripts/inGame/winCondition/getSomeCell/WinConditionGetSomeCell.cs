namespace Assets.Scripts.inGame.winCondition.getSomeCell
{
    public class WinConditionGetSomeCell : WinCondition {}
}
