/*
 * Block model with no members beyond those of BlockModel.
 */
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class ButterflyBlockModel : BlockModel
    {
    }
}
