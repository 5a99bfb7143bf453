/*
 * A block model that inherits only the damage-on-near-burst behaviour, so IsDamageOnNearBurst is
 * true.
 */
using Assets.scripts.inGame;

[System.Serializable]
public class RockBlockModel : DamageOnNearBurstBlockModel
{
}
