/*
 * On Start, picks the first rule that fits the current localization language and assigns its
 * texture, then resizes the UITexture to pixel-perfect. Rule order matters.
 */
using System;
using UnityEngine;

public class LocaleUITextureSwitcher : MonoBehaviour
{
	[Serializable]
	public struct LocaleTextureSwitchRule
	{
		public Texture         tex;
		public SystemLanguage  language;
		public bool            except;
	}
	
	[SerializeField]
	private UITexture textureToSwitch;

	[SerializeField] 
	private LocaleTextureSwitchRule[] switchRules;

	private void Start()
	{
		if (textureToSwitch == null)
			return;
		
		// The first match wins. An except rule fits every language but its own, so an except rule
		// placed early hides all later rules for those languages.
		for (int i = 0; i < switchRules.Length; i++)
		{
			if (switchRules[i].except)
			{
				if (switchRules[i].language.ToString() != Localization.language)
				{
					textureToSwitch.mainTexture = switchRules[i].tex;
					break;
				}
			}
			else if (switchRules[i].language.ToString() == Localization.language)
			{
				textureToSwitch.mainTexture = switchRules[i].tex;
				break;
			}
		}
		
		textureToSwitch.MakePixelPerfect();
	}
	
	
}
