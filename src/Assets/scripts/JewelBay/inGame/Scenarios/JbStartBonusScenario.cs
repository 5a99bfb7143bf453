/*
 * Declares a start scenario that adds nothing of its own, so it runs exactly the same start queue
 * and start modifications as JbStartScenario.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scenarios;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityUtils.GameEventModule;

namespace Assets.scripts.JewelBay.inGame.Scenarios
{
    public class JbStartBonusScenario : JbStartScenario
    {
    }
}
