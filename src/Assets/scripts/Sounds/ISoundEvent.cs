/*
 * Named sound event; Play takes an optional name that defaults to null.
 */
namespace Assets.scripts.Sounds
{
    public interface ISoundEvent
    {
        string SoundEventName { get; }
        void Play( string aSoundEventName = null );
    }
}
