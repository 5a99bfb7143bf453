/*
 * Music source that follows the music setting: it applies the flag on Start, reapplies it on each
 * change event, and optionally starts playback.
 */
using UnityEngine;

namespace Assets.Scripts.gameModules.gameSettings
{
	public class CDMusic:CDAudioSource
	{
		public bool playOnStart;
		
		public CDMusic()
		{
		}
		
		protected override void Start()
		{
			base.Start();
			settings.musicChangeEventHandler += onMusicChangeEvent;
			updateSound(settings.music);
			if(sound != null && playOnStart)
			{
				sound.Play();
			}
		}
		
		protected override void OnDestroy()
		{
			
			// settings is null if Start never ran, and in that case the unsubscribe is skipped.
			if(settings != null)
			{
				settings.musicChangeEventHandler -= onMusicChangeEvent;
			}
			base.OnDestroy();
		}
			public void onMusicChangeEvent()
		{
			updateSound(settings.music);
		}
	}
}
