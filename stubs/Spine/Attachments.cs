// Stand-in for the Spine runtime's attachments and their loader contract, shaped as this game's
// sprite-based loader (src/Spine/AtlasAttachmentLoader.cs) fills them: region and mesh attachments
// carry the sprite's material, UVs, vertices and triangles instead of atlas regions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
	/// <summary>Creates the attachments SkeletonJson reads; a null result leaves the attachment out.</summary>
	public interface AttachmentLoader {
		RegionAttachment NewRegionAttachment (Skin skin, string name, string path);
		MeshAttachment NewMeshAttachment (Skin skin, string name, string path);
		BoundingBoxAttachment NewBoundingBoxAttachment (Skin skin, string name);
		PathAttachment NewPathAttachment (Skin skin, string name);
		PointAttachment NewPointAttachment (Skin skin, string name);
		ClippingAttachment NewClippingAttachment (Skin skin, string name);
	}

	abstract public class Attachment {
		public string Name { get; private set; }

		protected Attachment (string name) {
			if (name == null) throw new ArgumentNullException("name", "name cannot be null");
			Name = name;
		}

		override public string ToString () {
			return Name;
		}
	}

	/// <summary>An attachment whose shape is a list of vertices (bounding box, clipping, path, mesh).</summary>
	public class VertexAttachment : Attachment {
		internal float[] vertices;

		public VertexAttachment (string name) : base(name) {
		}

		public float[] Vertices { get { return vertices; } set { vertices = value; } }
	}

	public class RegionAttachment : Attachment {
		public string Path { get; set; }
		public float Rotation { get; set; }

		public Material mat;
		public List<float> UVcoords;
		public List<Vector3> vertices;
		public float[] meshOffsets;
		public List<int> triangles;

		public RegionAttachment (string name) : base(name) {
		}
	}

	public class MeshAttachment : VertexAttachment {
		public string Path { get; set; }
		public float RegionU { get; set; }
		public float RegionV { get; set; }
		public float RegionU2 { get; set; }
		public float RegionV2 { get; set; }

		public Material mat;

		public MeshAttachment (string name) : base(name) {
		}
	}

	public class PathAttachment : VertexAttachment {
		public PathAttachment (string name) : base(name) {
		}
	}

	public class PointAttachment : Attachment {
		public PointAttachment (string name) : base(name) {
		}
	}

	/// <summary>A texture page, as a TextureLoader (src/Spine/TextureLoader.cs) loads one.</summary>
	public class AtlasPage {
		public string name;
		public object rendererObject;
	}
}
