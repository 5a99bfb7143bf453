// курвы.
namespace LobbyCurves
{
	/// <summary>
	/// NONE is first, so it is the default value of this enum.
	/// </summary>
	public enum PlaneType
	{
		NONE,
		WATER,
		GROUND
	}
}
