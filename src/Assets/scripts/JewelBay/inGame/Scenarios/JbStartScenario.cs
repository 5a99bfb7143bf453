/*
 * Extends the base start modifications so that starting a level also writes a failed state for it.
 * The failed state is written together with the life cost and the level's own start modifications.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.scenarios;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scenarios;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityUtils.GameEventModule;

namespace Assets.scripts.JewelBay.inGame.Scenarios
{
    public class JbStartScenario : BaseStartScenario
    {
        protected override List<UDModification> GetStartModifications()
        {
            var modifications = base.GetStartModifications();
            // The failed state is appended after the base list, so it is applied in the same
            // applayUDModifications call as the life and level modifications.
            modifications.AddRange(LvlUserData.createLvlStateModification(InGameCycleController.CurrentLvl.Id, LvlUserData.LVL_STATE_FAILED));

            return modifications;
        }
    }
}
