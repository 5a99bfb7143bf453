/*
 * Win condition with no members of its own; it gives the win-condition strategy map its own type
 * key.
 */
namespace Assets.scripts.inGame
{
    public class TunnelWinConditionModel : WinConditionModel
    {
    }
}
