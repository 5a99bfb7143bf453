/*
 * Adds no fields to its base. TurtleBlock casts its model to this type and uses the inherited
 * LifeCount as its growth cap.
 */
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class TurtleBlockModel : DamageOnNearBurstBlockModel
    {
        public TurtleBlockModel()
        {
        }
    }
}
