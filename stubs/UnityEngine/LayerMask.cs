// Stand-in for the Unity engine: LayerMask. The project's layer names are not here: the engine's
// built-in layers keep their numbers and every other name gets the next free user layer (8..31)
// the first time it is asked for, and keeps it.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly List<string> s_Names = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
		};

		private int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			var index = s_Names.IndexOf(layerName);
			if (index >= 0)
				return index;
			if (s_Names.Count >= 32)
				return -1;
			s_Names.Add(layerName);
			return s_Names.Count - 1;
		}
	}
}
