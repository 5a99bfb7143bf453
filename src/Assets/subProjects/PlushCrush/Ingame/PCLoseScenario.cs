/*
 * Uses BaseLoseScenario's lose flow without any changes.
 */
using Assets.Scripts.inGame.scenarios;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCLoseScenario : BaseLoseScenario
  {

  }
}
