/*
 * Three mode enums; Fixed, Tangent and Length are their respective zero defaults.
 */
namespace Spine
{
	public enum PositionMode { Fixed, Percent };
	public enum RotateMode { Tangent, Chain, ChainScale };
	public enum SpacingMode { Length, Fixed, Percent };
}
