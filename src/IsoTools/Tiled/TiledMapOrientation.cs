/*
 * Map orientation whose only value, Isometric, is therefore also the default.
 */
namespace IsoTools.Tiled
{
	public enum TiledMapOrientation
	{
		Isometric
	};
}
