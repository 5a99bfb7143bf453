/*
 * Picks one clip from sounds at random for the attached AudioSource on Awake.
 */
using UnityEngine;
using Assets.Modules.utils;

public class CDRandomSoundSetter : MonoBehaviour {
	public AudioClip[] sounds;

	void Awake()
	{
		if(GetComponent<AudioSource>() != null)
		{
			// RandomValue excludes its max, so the index ranges from 0 to Length - 1.
			GetComponent<AudioSource>().clip = sounds[CDRandom.RandomValue(0,sounds.Length)];
		}
		else
		{
			Debug.LogWarning("can not find AudioSource component!", this);
		}
	}
}
