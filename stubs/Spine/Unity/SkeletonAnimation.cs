// Stand-in for spine-unity's SkeletonAnimation: a SkeletonRenderer whose AnimationState the engine's
// frames advance (Update) and pose onto the skeleton, with AnimationName playing on track 0.
using System;
using UnityEngine;

namespace Spine.Unity {
	public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation, IAnimationStateComponent {
		[NonSerialized] public AnimationState state;

		[SerializeField] protected string _animationName;
		public bool loop;
		public float timeScale = 1;

		public event UpdateBonesDelegate UpdateLocal;
		public event UpdateBonesDelegate UpdateWorld;
		public event UpdateBonesDelegate UpdateComplete;

		public AnimationState AnimationState { get { return state; } }

		/// <summary>
		/// The animation on track 0. Setting another name plays it (looping as loop says); setting the
		/// playing one again leaves it running; null or empty clears the track.
		/// </summary>
		public string AnimationName {
			get {
				if (!valid) return _animationName;
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set {
				if (!valid) {
					_animationName = value;
					return;
				}
				TrackEntry entry = state.GetCurrent(0);
				if (entry != null && entry.Animation.Name == value) return;
				_animationName = value;
				if (string.IsNullOrEmpty(value))
					state.ClearTrack(0);
				else
					state.SetAnimation(0, value, loop);
			}
		}

		public override void Initialize (bool overwrite) {
			if (valid && !overwrite) return;
			base.Initialize(overwrite);
			state = null;
			if (!valid) return;
			state = new AnimationState(skeleton.data);
			if (!string.IsNullOrEmpty(_animationName)) {
				state.SetAnimation(0, _animationName, loop);
				Update(0);
			}
		}

		public void Update () {
			Update(Time.deltaTime);
		}

		public void Update (float deltaTime) {
			if (!valid) return;
			deltaTime *= timeScale;
			skeleton.Update(deltaTime);
			state.Update(deltaTime);
			state.Apply(skeleton);
			if (UpdateLocal != null) UpdateLocal(this);
			skeleton.UpdateWorldTransform();
			if (UpdateWorld != null) {
				UpdateWorld(this);
				skeleton.UpdateWorldTransform();
			}
			if (UpdateComplete != null) UpdateComplete(this);
		}
	}
}
