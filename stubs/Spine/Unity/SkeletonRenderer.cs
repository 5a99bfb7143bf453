// Stand-in for spine-unity's SkeletonRenderer: the component that builds a Skeleton from its
// SkeletonDataAsset and initial skin. Nothing is drawn here: there is no renderer.
using System;
using UnityEngine;

namespace Spine.Unity {
	public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent {
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;

		[NonSerialized] public bool valid;
		[NonSerialized] public Skeleton skeleton;

		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }

		public Skeleton Skeleton {
			get {
				Initialize(false);
				return skeleton;
			}
		}

		public virtual void Awake () {
			Initialize(false);
		}

		/// <summary>Builds the skeleton once; overwrite builds it again from the asset.</summary>
		public virtual void Initialize (bool overwrite) {
			if (valid && !overwrite) return;
			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null) return;
			SkeletonData skeletonData = skeletonDataAsset.GetSkeletonData(false);
			if (skeletonData == null) return;
			valid = true;
			skeleton = new Skeleton(skeletonData);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
				skeleton.SetSkin(initialSkinName);
			skeleton.SetSlotsToSetupPose();
			skeleton.UpdateWorldTransform();
		}

		public virtual void LateUpdate () {
		}
	}
}
