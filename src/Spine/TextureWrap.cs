/*
 * Texture wrap modes; MirroredRepeat is first, so it is the default value.
 */
namespace Spine {
	public enum TextureWrap { MirroredRepeat, ClampToEdge, Repeat }
}
