// Stand-in for the Spine runtime's posed skeleton: Skeleton, Bone (local pose and world transform),
// Slot, Skin and PathConstraint, built from SkeletonData and posed by the animation timelines.
using System;
using System.Collections.Generic;

namespace Spine {
	public class Skeleton {
		internal SkeletonData data;
		internal ExposedList<Bone> bones = new ExposedList<Bone>();
		internal ExposedList<Slot> slots = new ExposedList<Slot>();
		internal ExposedList<PathConstraint> pathConstraints = new ExposedList<PathConstraint>();
		internal Skin skin;
		internal float x, y, time;

		public Skeleton (SkeletonData data) {
			if (data == null) throw new ArgumentNullException("data", "data cannot be null.");
			this.data = data;
			foreach (var boneData in data.bones)
				bones.Add(new Bone(boneData, this, boneData.parent == null ? null : bones.Items[boneData.parent.index]));
			foreach (var slotData in data.slots)
				slots.Add(new Slot(slotData, bones.Items[slotData.boneData.index]));
			foreach (var constraintData in data.pathConstraints)
				pathConstraints.Add(new PathConstraint(constraintData));
			SetToSetupPose();
			UpdateWorldTransform();
		}

		public void Update (float delta) {
			time += delta;
		}

		/// <summary>Parents come before their children in the bone list, so one pass suffices.</summary>
		public void UpdateWorldTransform () {
			for (int i = 0; i < bones.Count; i++)
				bones.Items[i].UpdateWorldTransform();
		}

		public void SetToSetupPose () {
			SetBonesToSetupPose();
			SetSlotsToSetupPose();
		}

		public void SetBonesToSetupPose () {
			foreach (var bone in bones) bone.SetToSetupPose();
			foreach (var constraint in pathConstraints) {
				constraint.position = constraint.data.position;
				constraint.spacing = constraint.data.spacing;
			}
		}

		public void SetSlotsToSetupPose () {
			foreach (var slot in slots)
				slot.Attachment = slot.data.attachmentName == null ? null : GetAttachment(slot.data.index, slot.data.attachmentName);
		}

		public Bone FindBone (string boneName) {
			if (boneName == null) throw new ArgumentNullException("boneName", "boneName cannot be null.");
			foreach (var bone in bones) if (bone.data.name == boneName) return bone;
			return null;
		}

		public Slot FindSlot (string slotName) {
			if (slotName == null) throw new ArgumentNullException("slotName", "slotName cannot be null.");
			foreach (var slot in slots) if (slot.data.name == slotName) return slot;
			return null;
		}

		public void SetSkin (string skinName) {
			Skin found = data.FindSkin(skinName);
			if (found == null) throw new ArgumentException("Skin not found: " + skinName, "skinName");
			SetSkin(found);
		}

		/// <summary>Each slot shows the new skin's attachment of its setup name, where the skin has one.</summary>
		public void SetSkin (Skin newSkin) {
			skin = newSkin;
			if (newSkin == null) return;
			foreach (var slot in slots) {
				string name = slot.data.attachmentName;
				if (name == null) continue;
				Attachment attachment = newSkin.GetAttachment(slot.data.index, name);
				if (attachment != null) slot.Attachment = attachment;
			}
		}

		/// <summary>The skin's attachment first, then the default skin's.</summary>
		public Attachment GetAttachment (int slotIndex, string attachmentName) {
			if (skin != null) {
				Attachment attachment = skin.GetAttachment(slotIndex, attachmentName);
				if (attachment != null) return attachment;
			}
			return data.defaultSkin == null ? null : data.defaultSkin.GetAttachment(slotIndex, attachmentName);
		}
	}

	public class Bone {
		internal BoneData data;
		internal Skeleton skeleton;
		internal Bone parent;
		internal float x, y, rotation, scaleX, scaleY;
		internal float a, b, c, d, worldX, worldY;

		public Bone (BoneData data, Skeleton skeleton, Bone parent) {
			this.data = data;
			this.skeleton = skeleton;
			this.parent = parent;
			SetToSetupPose();
		}

		/// <summary>World position, in the skeleton's space (the GameObject's local space).</summary>
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }

		public void SetToSetupPose () {
			x = data.x;
			y = data.y;
			rotation = data.rotation;
			scaleX = data.scaleX;
			scaleY = data.scaleY;
		}

		/// <summary>
		/// The local pose (translate, rotate in degrees, scale) applied after the parent's world
		/// transform; a root bone sits at the skeleton's position.
		/// </summary>
		public void UpdateWorldTransform () {
			double radians = rotation * Math.PI / 180;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			float la = cos * scaleX, lb = -sin * scaleY, lc = sin * scaleX, ld = cos * scaleY;
			if (parent == null) {
				a = la;
				b = lb;
				c = lc;
				d = ld;
				worldX = x + skeleton.x;
				worldY = y + skeleton.y;
				return;
			}
			float pa = parent.a, pb = parent.b, pc = parent.c, pd = parent.d;
			worldX = pa * x + pb * y + parent.worldX;
			worldY = pc * x + pd * y + parent.worldY;
			a = pa * la + pb * lc;
			b = pa * lb + pb * ld;
			c = pc * la + pd * lc;
			d = pc * lb + pd * ld;
		}
	}

	public class Slot {
		internal SlotData data;
		internal Bone bone;
		internal Attachment attachment;

		public Slot (SlotData data, Bone bone) {
			this.data = data;
			this.bone = bone;
		}

		public Attachment Attachment { get { return attachment; } set { attachment = value; } }
	}

	/// <summary>Attachments by slot index and attachment name.</summary>
	public class Skin {
		internal string name;
		private readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

		public Skin (string name) {
			if (name == null) throw new ArgumentNullException("name", "name cannot be null.");
			this.name = name;
		}

		public void AddAttachment (int slotIndex, string name, Attachment attachment) {
			if (attachment == null) throw new ArgumentNullException("attachment", "attachment cannot be null.");
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		public Attachment GetAttachment (int slotIndex, string name) {
			Attachment attachment;
			attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
			return attachment;
		}

		public override string ToString () {
			return name;
		}
	}

	/// <summary>
	/// A path constraint's animated values. It keeps them for its timelines; it does not move bones
	/// along a path.
	/// </summary>
	public class PathConstraint {
		internal PathConstraintData data;
		internal float position, spacing;

		public PathConstraint (PathConstraintData data) {
			this.data = data;
			position = data.position;
			spacing = data.spacing;
		}
	}
}
