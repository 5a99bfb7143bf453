// Stand-in for the Spine runtime's setup-pose data: SkeletonData and the bone, slot, event and path
// constraint data it holds, as SkeletonJson reads them and Skeleton and the timelines use them.
using System;
using System.Collections.Generic;

namespace Spine {
	public class SkeletonData {
		internal string name;
		internal ExposedList<BoneData> bones = new ExposedList<BoneData>();
		internal ExposedList<SlotData> slots = new ExposedList<SlotData>();
		internal ExposedList<Skin> skins = new ExposedList<Skin>();
		internal Skin defaultSkin;
		internal ExposedList<EventData> events = new ExposedList<EventData>();
		internal ExposedList<Animation> animations = new ExposedList<Animation>();
		internal ExposedList<PathConstraintData> pathConstraints = new ExposedList<PathConstraintData>();

		public BoneData FindBone (string boneName) {
			foreach (var bone in bones) if (bone.name == boneName) return bone;
			return null;
		}

		public SlotData FindSlot (string slotName) {
			foreach (var slot in slots) if (slot.name == slotName) return slot;
			return null;
		}

		public Skin FindSkin (string skinName) {
			foreach (var skin in skins) if (skin.name == skinName) return skin;
			return null;
		}

		public EventData FindEvent (string eventName) {
			foreach (var eventData in events) if (eventData.name == eventName) return eventData;
			return null;
		}

		public Animation FindAnimation (string animationName) {
			foreach (var animation in animations) if (animation.name == animationName) return animation;
			return null;
		}

		public PathConstraintData FindPathConstraint (string constraintName) {
			foreach (var constraint in pathConstraints) if (constraint.name == constraintName) return constraint;
			return null;
		}
	}

	public class BoneData {
		internal int index;
		internal string name;
		internal BoneData parent;
		internal float length, x, y, rotation, scaleX = 1, scaleY = 1;

		public BoneData (int index, string name, BoneData parent) {
			this.index = index;
			this.name = name;
			this.parent = parent;
		}
	}

	public class SlotData {
		internal int index;
		internal string name;
		internal BoneData boneData;
		internal string attachmentName;

		public SlotData (int index, string name, BoneData boneData) {
			this.index = index;
			this.name = name;
			this.boneData = boneData;
		}
	}

	public class EventData {
		internal string name;

		public EventData (string name) {
			this.name = name;
		}

		public string Name { get { return name; } }
		public int Int { get; set; }
		public float Float { get; set; }
		public string String { get; set; }
	}

	/// <summary>An event fired by an animation's event timeline at its key's time.</summary>
	public class Event {
		internal readonly EventData data;
		internal readonly float time;

		public Event (float time, EventData data) {
			this.time = time;
			this.data = data;
		}

		public EventData Data { get { return data; } }
		public float Time { get { return time; } }
		public int Int { get; set; }
		public float Float { get; set; }
		public string String { get; set; }

		public override string ToString () {
			return data.name;
		}
	}

	/// <summary>
	/// Setup values of a path constraint. The constraint keeps its position and spacing, which its
	/// timelines animate; bones are not moved along the path here.
	/// </summary>
	public class PathConstraintData {
		internal string name;
		internal float position, spacing;

		public PathConstraintData (string name) {
			this.name = name;
		}
	}
}
