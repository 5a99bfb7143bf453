namespace Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle
{
    public interface IShuffleEstimateFunction {}
}
