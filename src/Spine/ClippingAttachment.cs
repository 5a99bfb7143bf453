using System;

namespace Spine {
	public class ClippingAttachment : VertexAttachment {
		/// <summary>
		/// Backing field for EndSlot. It stays null until set.
		/// </summary>
		internal SlotData endSlot;

		public ClippingAttachment (String name) : base(name) {
		}

		/// <summary>Clipping is performed between the clipping attachment's slot and the end slot. Returns null if clipping is done until the end of the skeleton's rendering.</summary>
		public SlotData EndSlot {
			get { return endSlot; }
			set { endSlot = value; }
		}
	}
}
