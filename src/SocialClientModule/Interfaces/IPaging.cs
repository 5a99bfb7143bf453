/*
 * Paging contract exposing next and previous pages, plus methods to move either way.
 */
namespace SocialClientModule.Interfaces
{
  public interface IPaging<T>
  {
    T NextPage { get; }
    T PreviousPage { get; }
    void Next();
    void Previous();
  }
}
