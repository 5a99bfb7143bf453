/*
 * Section subtype codes with explicit values 0 and 1.
 */
namespace PhotoshopFile
{
	public enum LayerSectionSubtype
	{
		Normal			= 0,
		SceneGroup	= 1,
	}
}
