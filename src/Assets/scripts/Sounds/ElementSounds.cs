/*
 * Holds the sound events of one kind of board element, assigned per view prefab in the inspector.
 * They are exposed read-only through IElementSounds for whatever plays them.
 */
using Assets.scripts.JewelBay.Sounds;
using UnityEngine;

namespace Assets.scripts.Sounds
{
    /// <summary>
    /// The sound events of one kind of board element, set on its view prefab.
    /// </summary>
    public class ElementSounds : MonoBehaviour, IElementSounds
    {
        [SerializeField] private SoundEvent soundOnDestroy;
        [SerializeField] private SoundEvent soundOnTouchDown;
        [SerializeField] private SoundEvent soundOnDamage;
        [SerializeField] private SoundEvent soundOnStart;
        [SerializeField] private SoundEvent soundOnFall;
        [SerializeField] private SoundEvent soundOnIdle;
        /// <summary>
        /// The flight has three events: when it starts, while it flies, and once it has flown.
        /// </summary>
        [SerializeField] private SoundEvent soundOnStartFly;
        [SerializeField] private SoundEvent soundOnFly;
        [SerializeField] private SoundEvent soundOnFlown;

        /// <summary>
        /// Each getter returns its serialized field as is. Only the prefab's inspector values
        /// decide the sounds, because nothing here sets them at run time.
        /// </summary>
        public SoundEvent SoundOnDestroy { get { return soundOnDestroy; } }
        public SoundEvent SoundOnTouchDown { get { return soundOnTouchDown; } }
        public SoundEvent SoundOnDamage { get { return soundOnDamage; } }
        public SoundEvent SoundOnStart { get { return soundOnStart; } }
        public SoundEvent SoundOnFall { get { return soundOnFall; } }
        public SoundEvent SoundOnIdle { get { return soundOnIdle; } }
        public SoundEvent SoundOnStartFly { get { return soundOnStartFly; } }
        public SoundEvent SoundOnFly { get { return soundOnFly; } }
        public SoundEvent SoundOnFlown { get { return soundOnFlown; } }
    }
}
