using System.Collections.Generic;

namespace Assets.scripts.inGame.scenarios
{
    /// <summary>
    /// A source of boosts used at the level start on top of those the player chose.
    /// </summary>
    public interface IAdditionalBoostProvider
    {
        IEnumerable<BaseStartScenario.BoostUsingSettings> GetAdditionalBoost();
    }
}
