/*
 * Reads one cell of a row as a string, selected by column id.
 */
namespace Google2u
{
	public interface IGoogle2uRow
	{
		string GetStringData(string in_colID);
	}
}
