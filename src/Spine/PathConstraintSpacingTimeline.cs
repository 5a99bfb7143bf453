/*
 * Animates a path constraint's spacing from time and spacing key pairs. Setup mixes the keyed
 * value from the setup spacing by alpha, and other poses mix it from the current spacing.
 */
using System;

namespace Spine {
	public class PathConstraintSpacingTimeline : PathConstraintPositionTimeline {
		public PathConstraintSpacingTimeline (int frameCount) : base(frameCount) {}

		override public int PropertyId {
			// The timeline type fills the bits from 24 upward, and the constraint index fills the
			// low 24 bits.
			get { return ((int)TimelineType.PathConstraintSpacing << 24) + pathConstraintIndex; }
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha, MixPose pose, MixDirection direction) {
			PathConstraint constraint = skeleton.pathConstraints.Items[pathConstraintIndex];
			float[] frames = this.frames;
			// Before the first key, Setup restores the setup spacing and Current eases toward it
			// by alpha. Any other pose leaves spacing unchanged.
			if (time < frames[0]) {
				switch (pose) {
				case MixPose.Setup:
					constraint.spacing = constraint.data.spacing;
					break;
				case MixPose.Current:
					constraint.spacing += (constraint.data.spacing - constraint.spacing) * alpha;
					break;
				}
				return;
			}

			float spacing;
			if (time >= frames[frames.Length - 2]) // Time is after last frame.
				spacing = frames[frames.Length - 1];
			else {
				// Interpolate between the previous frame and the current frame.
				int frame = Animation.BinarySearch(frames, time, 2);
				// Here frame is the index of the next key's time. With frames 0, 10, 1, 20 and
				// time 0.25, frame is 2, spacing starts at 10, and the raw fraction handed to
				// curve 0 is 0.25.
				spacing = frames[frame - 1];
				float frameTime = frames[frame];
				float percent = GetCurvePercent(frame / 2 - 1,
					1 - (time - frameTime) / (frames[frame - 2] - frameTime));

				spacing += (frames[frame + 1] - spacing) * percent;
			}

			if (pose == MixPose.Setup)
				constraint.spacing = constraint.data.spacing + (spacing - constraint.data.spacing) * alpha;
			else
				constraint.spacing += (spacing - constraint.spacing) * alpha;
		}
	}
}
