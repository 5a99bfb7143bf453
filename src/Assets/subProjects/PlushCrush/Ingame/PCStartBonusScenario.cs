/*
 * Starts bonus levels with CatsStartScenario's flow, unchanged.
 */
using Assets.subProjects.PlushCrush.Ingame;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCStartBonusScenario : CatsStartScenario
  {
  }
}
