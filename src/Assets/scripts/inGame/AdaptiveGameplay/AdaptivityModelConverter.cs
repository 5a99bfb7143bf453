/*
 * Gives integer codes for a block's type and decorator type; both methods return -1 for whatever
 * block is passed.
 */
namespace Assets.scripts.inGame.AdaptiveGameplay
{
    public class AdaptivityModelConverter
    {
        private readonly InGameModel inGameModel;

        public AdaptivityModelConverter(InGameModel inGameModel)
        {
        }

        public int GetBlockType(Block block)
        {
            return -1;
        }

        public int GetBlockDecoratorType(Block block)
        {
            return -1;
        }
    }
}
