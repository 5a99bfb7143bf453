/*
 * Auto-collecting block with no members beyond those of AutoCollectingBlockModel.
 */
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class AppleBlockModel : AutoCollectingBlockModel
    {
    }
}
