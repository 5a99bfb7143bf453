/*
 * Four blend modes; Normal is first, so it is the default value.
 */
namespace Spine
{
	public enum BlendMode
	{
		Normal,
		Additive,
		Multiply,
		Screen
	}
}
