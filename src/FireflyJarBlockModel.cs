/*
 * Near-burst-damaged block whose IsDamagable always reports true.
 */
using Assets.scripts.inGame;
using System;

[Serializable]
public class FireflyJarBlockModel : DamageOnNearBurstBlockModel
{
    public override bool IsDamagable { get => true; }
}
