/*
 * A ScoreManager subclass that adds no members and inherits all behaviour unchanged.
 */
using Assets.Scripts.inGame.scoreManager;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCScoreManager : ScoreManager
  {
  }
}
