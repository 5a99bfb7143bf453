/*
 * Contract for components exposing both their SkeletonDataAsset and their Skeleton as read-only
 * properties.
 */
namespace Spine.Unity {
	public interface ISkeletonComponent {
		SkeletonDataAsset SkeletonDataAsset { get; }
		Skeleton Skeleton { get; }
	}
}
