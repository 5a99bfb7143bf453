/*
 * Layer section kinds with explicit codes 0 to 3.
 */
namespace PhotoshopFile
{
	public enum LayerSectionType
	{
		Layer					= 0,
		OpenFolder			= 1,
		ClosedFolder		= 2,
		SectionDivider	= 3,
	}
}
