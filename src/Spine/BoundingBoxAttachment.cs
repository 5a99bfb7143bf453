/*
 * Bounding box attachment that only forwards its name to VertexAttachment.
 */
using System;

namespace Spine {
	public class BoundingBoxAttachment : VertexAttachment {
		public BoundingBoxAttachment (String name) : base(name) {
		}
	}
}
