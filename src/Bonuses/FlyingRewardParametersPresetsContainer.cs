using System.Collections.Generic;
using UnityEngine;

namespace Bonuses
{
	/// <summary>
	/// The flying reward presets by name; the loader registers it for the animations.
	/// </summary>
	public class FlyingRewardParametersPresetsContainer : ScriptableObject
	{
		public List<FlyingRewardParametersPreset> presets = new List<FlyingRewardParametersPreset>();

		/// <summary>
		/// The first preset with the name, or null.
		/// </summary>
		public FlyingRewardParametersPreset GetPreset(string presetName)
		{
			return presets.Find(p => p.name == presetName);
		}
	}
}
