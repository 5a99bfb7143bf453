/*
 * On start, makes every main-season episode available. It walks the sorted episode list and, for
 * each episode whose user data is not yet opened, applies that episode's unlocking modifications
 * through the user data manager.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine;

public class AllEpisodeUnlockingController : MonoBehaviour {
  protected void Start() {
    UnlockAllEpisodes();
  }

  public void UnlockAllEpisodes() {
    var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
    CommonGEModelManager geModelManager = (CommonGEModelManager) geManager.getModelManager();

    List<EpisodeModel> ourEpisodeModelList = geModelManager.GetSortedSeasonEpisodes(geModelManager.MainSeason);
    
    for (int c = 0; c < ourEpisodeModelList.Count; c++) {
      QUAVATRAUserDataManger udManager = (QUAVATRAUserDataManger)geManager.getUserDataManager();
      // Episodes that are already opened are skipped, so running this again applies nothing new to
      // them.
      if (!ourEpisodeModelList[c].EpisodeUserData.IsOpened) {
        udManager.applayUDModifications(ourEpisodeModelList[c].EpisodeUserData.CreateModificationsOnUnlocking(),
          true, false, false);
      }
    }
  }
}
