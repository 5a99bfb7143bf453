/*
 * Declares an ivy cell model type that adds no members of its own.
 */
namespace Assets.scripts.inGame
{
    public class IvyCellModel : CellModel
    {
    }
}
