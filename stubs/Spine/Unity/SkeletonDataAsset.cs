// Stand-in for spine-unity's SkeletonDataAsset: the exported skeleton JSON (a TextAsset) read once into
// SkeletonData through SkeletonJson. There is no renderer here, so attachments are made by name and path
// alone; no sprites or atlases are looked up for them.
using System;
using System.IO;
using UnityEngine;

namespace Spine.Unity {
	public class SkeletonDataAsset : ScriptableObject {
		public float scale = 0.01f;
		public TextAsset skeletonJSON;

		[NonSerialized] private SkeletonData skeletonData;

		public void Clear () {
			skeletonData = null;
		}

		public SkeletonData GetSkeletonData (bool quiet) {
			if (skeletonData != null) return skeletonData;
			if (skeletonJSON == null) {
				if (!quiet) Debug.LogError("Skeleton JSON file not set for SkeletonData asset: " + name, this);
				return null;
			}
			var json = new SkeletonJson(new NamedAttachmentLoader());
			json.Scale = scale;
			try {
				skeletonData = json.ReadSkeletonData(new StringReader(skeletonJSON.text));
			} catch (Exception e) {
				if (!quiet) Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + e.Message, this);
			}
			return skeletonData;
		}

		private class NamedAttachmentLoader : AttachmentLoader {
			public RegionAttachment NewRegionAttachment (Skin skin, string name, string path) { return new RegionAttachment(name); }
			public MeshAttachment NewMeshAttachment (Skin skin, string name, string path) { return new MeshAttachment(name); }
			public BoundingBoxAttachment NewBoundingBoxAttachment (Skin skin, string name) { return new BoundingBoxAttachment(name); }
			public PathAttachment NewPathAttachment (Skin skin, string name) { return new PathAttachment(name); }
			public PointAttachment NewPointAttachment (Skin skin, string name) { return new PointAttachment(name); }
			public ClippingAttachment NewClippingAttachment (Skin skin, string name) { return new ClippingAttachment(name); }
		}
	}
}
