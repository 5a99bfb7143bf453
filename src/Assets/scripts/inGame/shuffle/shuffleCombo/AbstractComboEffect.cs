namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public abstract class AbstractComboEffect {}
}
