/*
 * Near-burst-damaged block that keeps every member of DamageOnNearBurstBlockModel unchanged.
 */
namespace Assets.scripts.inGame
{
    public class LanternBlockModel : DamageOnNearBurstBlockModel
    {
    }
}
