/*
 * Delegate and contract for animated skeletons: each of the three events hands its handlers an
 * ISkeletonAnimation, and implementers also expose their Skeleton and a LateUpdate method.
 */
namespace Spine.Unity {
	public delegate void UpdateBonesDelegate (ISkeletonAnimation animated);

	/// <summary>Interface used for skeleton animated by Spine.AnimationState.</summary>
	public interface ISkeletonAnimation {

		event UpdateBonesDelegate UpdateLocal;
		event UpdateBonesDelegate UpdateWorld;
		event UpdateBonesDelegate UpdateComplete;

		void LateUpdate ();
		Skeleton Skeleton { get; }
	}
}
