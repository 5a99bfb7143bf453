/*
 * Gates replaying a lost bonus level on the bonus access resource. With unlimited or positive
 * access the base replay runs. Otherwise a time-lock popup shows the time until the resource
 * restores; on close the level is reloaded if the popup reports it was unlocked, else the player
 * goes to the lobby.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scenarios;
using Assets.scripts.inGame.InGameCycleController;
using Assets.subProjects.PlushCrush.Popups;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCLoseBonusScenario : BaseLoseBonusScenario
  {
    protected override void OnReplayRequest()
    {
      ResourceUserData resData = modelManager.BonusLvlAccessResource.ResourceUserData;
      if(resData.IsInfinited || resData.Value > 0)
        base.OnReplayRequest();
      else
      {
        Singleton<PopupManager>.Instance.OpenPopup("BonusLevelPopups/BonusLevelTimeLock/jb_BonusLevelTimeLockPopup", delegate(Popup popup)
          {
            PCBonusLevelTimeLockPopup textPop = (PCBonusLevelTimeLockPopup) popup;
            textPop.SetUp(modelManager.BonusLvlAccessResource.ResourceUserData.TimeToRestore, inGameCycleController.CurrentLvl);
          }, delegate(Popup popup)
          {
            PCBonusLevelTimeLockPopup textPop = (PCBonusLevelTimeLockPopup) popup;
            // Set by the popup after a completed purchase.
            if(textPop.IsBonusLvlUnlocked)
            {
              deinitAndLoadInGame();
            }
            else
            {
              goToLobby();
            }
          });
      }
    }
  }
}
