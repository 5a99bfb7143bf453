/*
 * Holds one styled span of subtitle text: its start index, its length, and its color, bold, italic
 * and underline flags. The constructor chains to this() so the auto-property backing fields are
 * assigned before the properties are set.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem {
	/// <summary>
	/// Emphasis settings that may be applied to subtitle text.
	/// </summary>
    public struct Emphasis {
		public Emphasis(int startIndex, int length, Color color, bool bold, bool italic, bool underline) : this() {
			this.startIndex = startIndex;
			this.length = length;
			this.color = color;
			this.bold = bold;
			this.italic = italic;
			this.underline = underline;
		}

		public int startIndex { get; set; }
		public int length { get; set; }
		public Color color { get; set; }
		public bool bold { get; set; }
		public bool italic { get; set; }
		public bool underline { get; set; }
	}
}
