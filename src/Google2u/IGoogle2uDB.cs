/*
 * Looks up a row by its string key and returns an IGoogle2uRow.
 */
namespace Google2u
{
	public interface IGoogle2uDB
	{
		IGoogle2uRow GetGenRow(string in_rowString);
	}
}
