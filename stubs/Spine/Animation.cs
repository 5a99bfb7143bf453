// Stand-in for the Spine runtime's animations: Animation and the keyed timelines that pose a skeleton
// at a given time (bone rotate/translate/scale, slot attachment, events, and the path constraint position
// timeline that src/Spine/PathConstraintSpacingTimeline.cs extends), with linear, stepped and bezier curves.
using System;

namespace Spine {
	public class Animation {
		internal string name;
		internal ExposedList<Timeline> timelines;
		internal float duration;

		public Animation (string name, ExposedList<Timeline> timelines, float duration) {
			if (name == null) throw new ArgumentNullException("name", "name cannot be null.");
			this.name = name;
			this.timelines = timelines;
			this.duration = duration;
		}

		public string Name { get { return name; } }
		public float Duration { get { return duration; } }

		/// <summary>
		/// Poses the skeleton at time; events keyed after lastTime and up to time go to events. A
		/// looping animation wraps both times into its duration.
		/// </summary>
		public void Apply (Skeleton skeleton, float lastTime, float time, bool loop, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction) {
			if (loop && duration != 0) {
				time %= duration;
				if (lastTime > 0) lastTime %= duration;
			}
			for (int i = 0; i < timelines.Count; i++)
				timelines.Items[i].Apply(skeleton, lastTime, time, events, alpha, pose, direction);
		}

		/// <summary>
		/// Keys are step entries long and start with their time. Returns the index of the first key
		/// later than target, for a target at or after the first key and before the last.
		/// </summary>
		internal static int BinarySearch (float[] values, float target, int step) {
			int low = 1, high = values.Length / step - 1;
			while (low < high) {
				int middle = (low + high) / 2;
				if (values[middle * step] > target)
					high = middle;
				else
					low = middle + 1;
			}
			return low * step;
		}
	}

	public interface Timeline {
		void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction);
		/// <summary>The timeline type above bit 24 and the bone, slot or constraint index below.</summary>
		int PropertyId { get; }
	}

	public enum TimelineType {
		Rotate = 0, Translate, Scale, Attachment, Event, PathConstraintPosition, PathConstraintSpacing
	}

	/// <summary>A timeline whose values change between keys along a linear, stepped or bezier curve.</summary>
	abstract public class CurveTimeline : Timeline {
		private const float Linear = 0, Stepped = 1, Bezier = 2;
		private const int CurveSize = 5; // kind, then the control points cx1, cy1, cx2, cy2

		private readonly float[] curves;

		protected CurveTimeline (int frameCount) {
			if (frameCount <= 0) throw new ArgumentException("frameCount must be > 0: " + frameCount, "frameCount");
			curves = new float[(frameCount - 1) * CurveSize];
		}

		abstract public int PropertyId { get; }

		abstract public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction);

		public void SetStepped (int frameIndex) {
			curves[frameIndex * CurveSize] = Stepped;
		}

		/// <summary>Control points of the bezier from (0,0) to (1,1) between this key and the next.</summary>
		public void SetCurve (int frameIndex, float cx1, float cy1, float cx2, float cy2) {
			int i = frameIndex * CurveSize;
			curves[i] = Bezier;
			curves[i + 1] = cx1;
			curves[i + 2] = cy1;
			curves[i + 3] = cx2;
			curves[i + 4] = cy2;
		}

		/// <summary>The share of the value change reached at the given share of the time between keys.</summary>
		public float GetCurvePercent (int frameIndex, float percent) {
			percent = Math.Max(0, Math.Min(1, percent));
			int i = frameIndex * CurveSize;
			float kind = curves[i];
			if (kind == Linear) return percent;
			if (kind == Stepped) return 0;
			// Finds the curve parameter whose x is percent by halving, then gives its y.
			float low = 0, high = 1;
			for (int n = 0; n < 20; n++) {
				float t = (low + high) / 2;
				if (BezierAt(t, curves[i + 1], curves[i + 3]) < percent)
					low = t;
				else
					high = t;
			}
			return BezierAt((low + high) / 2, curves[i + 2], curves[i + 4]);
		}

		private static float BezierAt (float t, float p1, float p2) {
			float u = 1 - t;
			return 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t;
		}

		/// <summary>
		/// The key at or before time and the curved share of the way to the next key (0 at or after
		/// the last key); false before the first key.
		/// </summary>
		protected bool FindKey (float[] frames, int entries, float time, out int key, out float percent) {
			key = 0;
			percent = 0;
			if (time < frames[0]) return false;
			if (time >= frames[frames.Length - entries]) {
				key = frames.Length - entries;
				return true;
			}
			int next = Animation.BinarySearch(frames, time, entries);
			key = next - entries;
			percent = GetCurvePercent(key / entries, (time - frames[key]) / (frames[next] - frames[key]));
			return true;
		}

		protected static float ValueAt (float[] frames, int entries, int key, int offset, float percent) {
			float value = frames[key + offset];
			if (percent == 0) return value;
			return value + (frames[key + entries + offset] - value) * percent;
		}
	}

	/// <summary>Keys of (time, degrees) added to the bone's setup rotation.</summary>
	public class RotateTimeline : CurveTimeline {
		public const int ENTRIES = 2;
		internal int boneIndex;
		internal float[] frames;

		public RotateTimeline (int frameCount) : base(frameCount) {
			frames = new float[frameCount * ENTRIES];
		}

		override public int PropertyId {
			get { return ((int)TimelineType.Rotate << 24) + boneIndex; }
		}

		public void SetFrame (int frameIndex, float time, float degrees) {
			frames[frameIndex * ENTRIES] = time;
			frames[frameIndex * ENTRIES + 1] = degrees;
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction) {
			Bone bone = skeleton.bones.Items[boneIndex];
			int key;
			float percent;
			if (!FindKey(frames, ENTRIES, time, out key, out percent)) {
				if (pose == MixPose.Setup) bone.rotation = bone.data.rotation;
				return;
			}
			float degrees = frames[key + 1];
			if (percent != 0) {
				// Turns the short way round: a change of 350 degrees is taken as -10.
				float change = frames[key + ENTRIES + 1] - degrees;
				change -= 360 * (float)Math.Round(change / 360);
				degrees += change * percent;
			}
			if (pose == MixPose.Setup)
				bone.rotation = bone.data.rotation + degrees * alpha;
			else
				bone.rotation += (bone.data.rotation + degrees - bone.rotation) * alpha;
		}
	}

	/// <summary>Keys of (time, x, y) added to the bone's setup position.</summary>
	public class TranslateTimeline : CurveTimeline {
		public const int ENTRIES = 3;
		internal int boneIndex;
		internal float[] frames;

		public TranslateTimeline (int frameCount) : base(frameCount) {
			frames = new float[frameCount * ENTRIES];
		}

		override public int PropertyId {
			get { return ((int)TimelineType.Translate << 24) + boneIndex; }
		}

		public void SetFrame (int frameIndex, float time, float x, float y) {
			frames[frameIndex * ENTRIES] = time;
			frames[frameIndex * ENTRIES + 1] = x;
			frames[frameIndex * ENTRIES + 2] = y;
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction) {
			Bone bone = skeleton.bones.Items[boneIndex];
			int key;
			float percent;
			if (!FindKey(frames, ENTRIES, time, out key, out percent)) {
				if (pose == MixPose.Setup) {
					bone.x = bone.data.x;
					bone.y = bone.data.y;
				}
				return;
			}
			float x = bone.data.x + ValueAt(frames, ENTRIES, key, 1, percent);
			float y = bone.data.y + ValueAt(frames, ENTRIES, key, 2, percent);
			if (pose == MixPose.Setup) {
				bone.x = bone.data.x + (x - bone.data.x) * alpha;
				bone.y = bone.data.y + (y - bone.data.y) * alpha;
			} else {
				bone.x += (x - bone.x) * alpha;
				bone.y += (y - bone.y) * alpha;
			}
		}
	}

	/// <summary>Keys of (time, x, y) multiplying the bone's setup scale.</summary>
	public class ScaleTimeline : TranslateTimeline {
		public ScaleTimeline (int frameCount) : base(frameCount) {
		}

		override public int PropertyId {
			get { return ((int)TimelineType.Scale << 24) + boneIndex; }
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction) {
			Bone bone = skeleton.bones.Items[boneIndex];
			int key;
			float percent;
			if (!FindKey(frames, ENTRIES, time, out key, out percent)) {
				if (pose == MixPose.Setup) {
					bone.scaleX = bone.data.scaleX;
					bone.scaleY = bone.data.scaleY;
				}
				return;
			}
			float x = bone.data.scaleX * ValueAt(frames, ENTRIES, key, 1, percent);
			float y = bone.data.scaleY * ValueAt(frames, ENTRIES, key, 2, percent);
			if (pose == MixPose.Setup) {
				bone.scaleX = bone.data.scaleX + (x - bone.data.scaleX) * alpha;
				bone.scaleY = bone.data.scaleY + (y - bone.data.scaleY) * alpha;
			} else {
				bone.scaleX += (x - bone.scaleX) * alpha;
				bone.scaleY += (y - bone.scaleY) * alpha;
			}
		}
	}

	/// <summary>Keys of (time, attachment name) for one slot; a null name shows nothing.</summary>
	public class AttachmentTimeline : Timeline {
		internal int slotIndex;
		internal float[] frames;
		internal string[] attachmentNames;

		public AttachmentTimeline (int frameCount) {
			frames = new float[frameCount];
			attachmentNames = new string[frameCount];
		}

		public int PropertyId {
			get { return ((int)TimelineType.Attachment << 24) + slotIndex; }
		}

		public void SetFrame (int frameIndex, float time, string attachmentName) {
			frames[frameIndex] = time;
			attachmentNames[frameIndex] = attachmentName;
		}

		public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction) {
			Slot slot = skeleton.slots.Items[slotIndex];
			string name;
			if (time < frames[0]) {
				if (pose != MixPose.Setup) return;
				name = slot.data.attachmentName;
			} else {
				int key = time >= frames[frames.Length - 1] ? frames.Length - 1 : Animation.BinarySearch(frames, time, 1) - 1;
				name = attachmentNames[key];
			}
			slot.Attachment = name == null ? null : skeleton.GetAttachment(slotIndex, name);
		}
	}

	/// <summary>Fires each keyed event whose time is after lastTime and up to time.</summary>
	public class EventTimeline : Timeline {
		internal float[] frames;
		internal Event[] events;

		public EventTimeline (int frameCount) {
			frames = new float[frameCount];
			events = new Event[frameCount];
		}

		public int PropertyId {
			get { return (int)TimelineType.Event << 24; }
		}

		public void SetFrame (int frameIndex, Event e) {
			frames[frameIndex] = e.Time;
			events[frameIndex] = e;
		}

		public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha, MixPose pose, MixDirection direction) {
			if (firedEvents == null) return;
			if (lastTime > time) {
				// A loop wrapped: the events up to the end of the animation first, then from its start.
				Apply(skeleton, lastTime, float.MaxValue, firedEvents, alpha, pose, direction);
				lastTime = -1f;
			}
			for (int i = 0; i < frames.Length; i++)
				if (frames[i] > lastTime && frames[i] <= time) firedEvents.Add(events[i]);
		}
	}

	/// <summary>Keys of (time, position) for a path constraint.</summary>
	public class PathConstraintPositionTimeline : CurveTimeline {
		public const int ENTRIES = 2;
		internal int pathConstraintIndex;
		internal float[] frames;

		public PathConstraintPositionTimeline (int frameCount) : base(frameCount) {
			frames = new float[frameCount * ENTRIES];
		}

		override public int PropertyId {
			get { return ((int)TimelineType.PathConstraintPosition << 24) + pathConstraintIndex; }
		}

		public void SetFrame (int frameIndex, float time, float value) {
			frames[frameIndex * ENTRIES] = time;
			frames[frameIndex * ENTRIES + 1] = value;
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixPose pose, MixDirection direction) {
			PathConstraint constraint = skeleton.pathConstraints.Items[pathConstraintIndex];
			int key;
			float percent;
			if (!FindKey(frames, ENTRIES, time, out key, out percent)) {
				if (pose == MixPose.Setup) constraint.position = constraint.data.position;
				return;
			}
			float position = ValueAt(frames, ENTRIES, key, 1, percent);
			if (pose == MixPose.Setup)
				constraint.position = constraint.data.position + (position - constraint.data.position) * alpha;
			else
				constraint.position += (position - constraint.position) * alpha;
		}
	}
}
