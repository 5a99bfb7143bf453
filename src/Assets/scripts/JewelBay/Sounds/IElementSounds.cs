/*
 * Read-only SoundEvent properties, one per element moment, such as destroy, damage and fall, plus
 * the start, ongoing and finished phases of flight.
 */
using Assets.scripts.Sounds;

namespace Assets.scripts.JewelBay.Sounds
{
    public interface IElementSounds
    {
        SoundEvent SoundOnDestroy { get; }
        SoundEvent SoundOnTouchDown { get; }
        SoundEvent SoundOnDamage { get; }
        SoundEvent SoundOnStart { get; }
        SoundEvent SoundOnFall { get; }
        SoundEvent SoundOnIdle { get; }
        SoundEvent SoundOnStartFly { get; }
        SoundEvent SoundOnFly { get; }
        SoundEvent SoundOnFlown { get; }
    }
}
