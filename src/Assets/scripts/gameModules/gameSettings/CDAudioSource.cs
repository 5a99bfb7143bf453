/*
 * Base for components that mute their AudioSource according to a GameSettings flag. Start resolves
 * both, and subclasses call it before subscribing to settings changes.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;

namespace Assets.Scripts.gameModules.gameSettings
{
	public abstract class CDAudioSource:MonoBehaviour
	{
		
		protected AudioSource sound;
		
		protected GameSettings settings;

		protected CDAudioSource()
		{
		}
		
		protected virtual void Start()
		{
			settings =  ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;
			sound =  gameObject.GetComponent<AudioSource>();
		}
		
		protected virtual void OnDestroy()
		{			
		}
		
		/// <summary>
		/// Does nothing when the GameObject has no AudioSource.
		/// </summary>
		protected virtual void updateSound(bool isActive)
		{
			if(sound != null)
			{
				sound.mute = !isActive;
			}
		}
	}
}
