// Stand-in for the Spine runtime's AnimationState: tracks of queued animations advanced by Update and
// posed onto a skeleton by Apply, firing Start, End, Complete (each time a loop or the animation ends)
// and keyed Event callbacks. A new animation replaces the old one at once: there is no cross-fade mixing.
using System;
using System.Collections.Generic;

namespace Spine {
	public class AnimationState {
		public delegate void TrackEntryDelegate (TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate (TrackEntry trackEntry, Event e);

		public event TrackEntryDelegate Start, End, Complete;
		public event TrackEntryEventDelegate Event;

		private readonly SkeletonData data;
		private readonly List<TrackEntry> tracks = new List<TrackEntry>();
		private readonly ExposedList<Event> firedEvents = new ExposedList<Event>();
		private float timeScale = 1;

		public AnimationState (SkeletonData data) {
			if (data == null) throw new ArgumentNullException("data", "data cannot be null.");
			this.data = data;
		}

		public float TimeScale { get { return timeScale; } set { timeScale = value; } }

		/// <summary>Advances every track's time; a delayed first entry counts up from below zero.</summary>
		public void Update (float delta) {
			delta *= timeScale;
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry entry = tracks[i];
				if (entry != null) entry.trackTime += delta * entry.timeScale;
			}
		}

		/// <summary>
		/// Poses the skeleton with each track's current entry, fires its events, and moves on to a queued
		/// entry once its delay has passed. Callbacks may set or clear the track.
		/// </summary>
		public void Apply (Skeleton skeleton) {
			if (skeleton == null) throw new ArgumentNullException("skeleton", "skeleton cannot be null.");
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry entry = tracks[i];
				while (entry != null && entry.trackTime >= 0) {
					TrackEntry next = entry.next;
					bool switching = next != null && entry.trackTime >= next.delay;
					// The entry plays up to the moment the next one takes over, never back in time.
					float switchTime = switching ? Math.Max(next.delay, entry.trackLast) : entry.trackTime;
					ApplyEntry(skeleton, entry, switchTime, i == 0 ? MixPose.Setup : MixPose.Current);
					if (!switching || tracks[i] != entry) break;
					next.trackTime = entry.trackTime - switchTime;
					tracks[i] = next;
					OnEnd(entry);
					OnStart(next);
					if (tracks[i] != next) break;
					entry = next;
				}
			}
		}

		private void ApplyEntry (Skeleton skeleton, TrackEntry entry, float time, MixPose pose) {
			float lastTime = entry.trackLast;
			entry.animation.Apply(skeleton, lastTime, time, entry.loop, firedEvents, entry.alpha, pose, MixDirection.In);
			entry.trackLast = time;

			var events = new Event[firedEvents.Count];
			Array.Copy(firedEvents.Items, events, events.Length);
			firedEvents.Clear();
			foreach (Event fired in events) {
				entry.OnEvent(fired);
				if (Event != null) Event(entry, fired);
			}

			float duration = entry.animation.duration;
			bool complete;
			if (entry.loop)
				complete = duration == 0 || Math.Floor(time / duration) > Math.Floor(Math.Max(lastTime, 0) / duration);
			else
				complete = lastTime < duration && time >= duration;
			if (complete) {
				entry.OnComplete();
				if (Complete != null) Complete(entry);
			}
		}

		public TrackEntry SetAnimation (int trackIndex, string animationName, bool loop) {
			return SetAnimation(trackIndex, FindAnimation(animationName), loop);
		}

		/// <summary>Replaces the track's current entry and drops the entries queued after it.</summary>
		public TrackEntry SetAnimation (int trackIndex, Animation animation, bool loop) {
			if (animation == null) throw new ArgumentNullException("animation", "animation cannot be null.");
			TrackEntry current = GetCurrent(trackIndex);
			var entry = new TrackEntry(trackIndex, animation, loop);
			while (tracks.Count <= trackIndex) tracks.Add(null);
			tracks[trackIndex] = entry;
			if (current != null) {
				current.next = null;
				OnEnd(current);
			}
			OnStart(entry);
			return entry;
		}

		public TrackEntry AddAnimation (int trackIndex, string animationName, bool loop, float delay) {
			return AddAnimation(trackIndex, FindAnimation(animationName), loop, delay);
		}

		/// <summary>
		/// Queues an animation to start delay seconds after the start of the one before it. A delay of
		/// zero or less counts from the end of that one (of its loop under way, when it loops). On an
		/// empty track it starts after delay.
		/// </summary>
		public TrackEntry AddAnimation (int trackIndex, Animation animation, bool loop, float delay) {
			if (animation == null) throw new ArgumentNullException("animation", "animation cannot be null.");
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null) {
				TrackEntry first = SetAnimation(trackIndex, animation, loop);
				first.delay = Math.Max(delay, 0);
				first.trackTime = -first.delay;
				return first;
			}
			while (last.next != null) last = last.next;
			var entry = new TrackEntry(trackIndex, animation, loop);
			if (delay <= 0) {
				float duration = last.animation.duration;
				float end = last.loop && duration > 0 ? duration * ((float)Math.Floor(last.trackTime / duration) + 1) : Math.Max(duration, last.trackTime);
				delay = Math.Max(end + delay, 0);
			}
			entry.delay = delay;
			last.next = entry;
			return entry;
		}

		public void ClearTracks () {
			for (int i = 0; i < tracks.Count; i++)
				ClearTrack(i);
			tracks.Clear();
		}

		public void ClearTrack (int trackIndex) {
			TrackEntry current = GetCurrent(trackIndex);
			if (current == null) return;
			tracks[trackIndex] = null;
			current.next = null;
			OnEnd(current);
		}

		public TrackEntry GetCurrent (int trackIndex) {
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		private Animation FindAnimation (string animationName) {
			Animation animation = data.FindAnimation(animationName);
			if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return animation;
		}

		private void OnStart (TrackEntry entry) {
			entry.OnStart();
			if (Start != null) Start(entry);
		}

		private void OnEnd (TrackEntry entry) {
			entry.OnEnd();
			if (End != null) End(entry);
		}
	}

	/// <summary>One animation playing, or queued to play, on a track.</summary>
	public class TrackEntry {
		internal readonly int trackIndex;
		internal readonly Animation animation;
		internal TrackEntry next;
		internal bool loop;
		internal float delay, trackTime, trackLast = -1, timeScale = 1, alpha = 1;

		public event AnimationState.TrackEntryDelegate Start, End, Complete;
		public event AnimationState.TrackEntryEventDelegate Event;

		internal TrackEntry (int trackIndex, Animation animation, bool loop) {
			this.trackIndex = trackIndex;
			this.animation = animation;
			this.loop = loop;
		}

		public int TrackIndex { get { return trackIndex; } }
		public Animation Animation { get { return animation; } }
		public TrackEntry Next { get { return next; } }
		public bool Loop { get { return loop; } set { loop = value; } }
		public float Delay { get { return delay; } }
		/// <summary>Seconds since this entry started, scaled by the time scales.</summary>
		public float TrackTime { get { return trackTime; } set { trackTime = value; } }
		public float TimeScale { get { return timeScale; } set { timeScale = value; } }

		/// <summary>The time within the animation: wrapped when looping, else held at its end.</summary>
		public float AnimationTime {
			get {
				float duration = animation.duration;
				float time = Math.Max(trackTime, 0);
				if (loop) return duration == 0 ? 0 : time % duration;
				return Math.Min(time, duration);
			}
		}

		public bool IsComplete { get { return trackTime >= animation.duration; } }

		internal void OnStart () { if (Start != null) Start(this); }
		internal void OnEnd () { if (End != null) End(this); }
		internal void OnComplete () { if (Complete != null) Complete(this); }
		internal void OnEvent (Event e) { if (Event != null) Event(this, e); }

		override public string ToString () {
			return animation.name;
		}
	}
}
