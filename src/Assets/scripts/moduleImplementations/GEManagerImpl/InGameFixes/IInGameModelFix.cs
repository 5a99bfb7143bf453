/*
 * Applies a change to an InGameModel and returns a bool result.
 */
using Assets.scripts.inGame;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes
{
    public interface IInGameModelFix
    {
        bool FixInGame( InGameModel inGame );
    }
}
