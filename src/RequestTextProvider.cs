/*
 * Turns a social request type into message text. It maps the type to a localization key and picks
 * one of that key's variations at random.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.scripts.JewelBay.Components;

// this class maps request types to actual string of texts
public class RequestTextProvider {

	static Dictionary<string, string> _localizationDictionary = new Dictionary<string, string>()
		{
			{"ask_invite", "social_ask"},
			{"get_coins", "social_get_coins"},
			{"ask_life", "social_ask_life"},
			{"send_life", "social_send_life"},
			{"send_rum", "social_send_rum"},
			{"ask_rum", "social_ask_rum"},
			{"thank_coins", "social_thx"},
			{"get_moves", "social_thx_for_help"},
			{"send_moves", "social_send_moves"},
			{"thank_moves", "social_thx_for_moves"}
		};

	public static string GetText(string type)
	{
		// An unknown type logs an error and yields an empty string instead of throwing.
		if (!_localizationDictionary.ContainsKey(type))
		{
			Debug.LogError("Epmty localization key");
			return string.Empty;
		}

		List<string> variations = LocalizationHelper.GetVariations(_localizationDictionary[type]);
		// With int arguments Random.Range excludes the upper bound, so with 3 variations the index
		// is 0, 1 or 2. The variation list must not be empty.
		return variations[Random.Range(0, variations.Count)];
	}
}
