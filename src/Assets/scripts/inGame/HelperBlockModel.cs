/*
 * A serializable BlockModel subtype that adds no fields, used to build helper blocks.
 */
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class HelperBlockModel : BlockModel {
    }
}
