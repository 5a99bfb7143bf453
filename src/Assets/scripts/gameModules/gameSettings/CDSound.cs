/*
 * Sound effect source that mutes or unmutes itself from the sound setting on Start and on every
 * sound change event, and unsubscribes when destroyed.
 */
using UnityEngine;

namespace Assets.Scripts.gameModules.gameSettings
{
	public class CDSound:CDAudioSource
	{
		
		public CDSound()
		{
		}
		
		protected override void Start ()
		{
			base.Start();
			settings.soundChangeEventHandler += onSoundChangeEvent;
			updateSound(settings.sound);
		}
		
		protected override void OnDestroy()
		{
			if(settings != null)
			{
				settings.soundChangeEventHandler -= onSoundChangeEvent;
			}
			
			base.OnDestroy();
		}
		
		public void onSoundChangeEvent() 
		{		
			updateSound(settings.sound);
		}
			
	}
}
