/*
 * Mix direction and mix pose enums; In and Setup are their zero defaults.
 */
namespace Spine
{
	public enum MixDirection { In, Out };
	public enum MixPose { Setup, Current, CurrentLayered };
}
