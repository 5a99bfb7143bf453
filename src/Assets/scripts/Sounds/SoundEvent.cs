/*
 * Plays a named sound through the AudioManager singleton's sound controller. It plays either from
 * Start when fireOnStart is set, or whenever Play is called.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;

namespace Assets.scripts.Sounds
{
	public class SoundEvent : MonoBehaviour, ISoundEvent
	{
		public string SoundEventName { get { return soundEvent; } }

		public bool fireOnStart;

		public string soundEvent;

		private void Start()
		{
			if (fireOnStart)
			{
				Play();
			}
		}

		public void Play(string aSoundEventName=null)
		{
			// A non-empty argument overrides the inspector's soundEvent. If both are null or
			// empty, Play returns without calling the sound controller.
			aSoundEventName = !string.IsNullOrEmpty(aSoundEventName) ? aSoundEventName : soundEvent;
            if (string.IsNullOrEmpty(aSoundEventName))
            {
                return;
            }

            Singleton<AudioManager>.Instance.SoundController.Play(aSoundEventName);
		}

		public void StopSound(string aSoundGroupName=null)
		{
            if (string.IsNullOrEmpty(aSoundGroupName))
            {
                return;
            }
        }
	}
}
