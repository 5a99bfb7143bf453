/*
 * Hides the big gun until the player has reached a set level. The title of the last available
 * non-bonus level is parsed as a number and compared with openFromLevel.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;

public class CatsBigGunController : BigGunController
{
  [SerializeField] int openFromLevel = 17;
  protected override void Start()
  {
    int lastLevel;
    AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
    QUAVATRAUserDataManger userDataManager = (QUAVATRAUserDataManger)geManager.getUserDataManager();
    LvlModel lastAvailableLevel = userDataManager.GetLastAvailableNotBonusLvl();
    // A non-numeric title leaves lastLevel at 0, which keeps the gun hidden for any positive
    // openFromLevel.
    int.TryParse(lastAvailableLevel.Title, out lastLevel);
    if (lastLevel < openFromLevel)
    {
      gameObject.SetActive(false);
      return;
    }

    base.Start();
  }
}
