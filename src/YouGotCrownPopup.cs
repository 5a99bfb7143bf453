/*
 * Shows a gold, silver or bronze crown for a level position and can post it to the user's social
 * page.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using SocialClientModule;
using UnityEngine;

public class YouGotCrownPopup : BaseNGUIPopup
{
  [SerializeField]
  [Header("Schemas")]
  private GameObject bronze;
  [SerializeField]
  private GameObject silver;
  [SerializeField]
  private GameObject gold;

  private LvlModel lvlModel;
  private int _userPos;
  /// <summary>
  /// Maps positions 1 to 3 to the crown names used in the share post.
  /// </summary>
  private Dictionary<int, string> CROWN_TYPE_NAMES = new Dictionary<int, string>
  {
    {
      1,
      "gold"
    },
    {
      2,
      "silver"
    },
    {
      3,
      "bronze"
    }
  };

  public void Init(int userPos, LvlModel lvlMod)
  {
    lvlModel = lvlMod;
    _userPos = userPos;
    // Only one schema is enabled; positions outside 1 to 3 enable none.
    switch(userPos)
    {
      case 1:
        gold.SetActive(true);
        break;
      case 2:
        silver.SetActive(true);
        break;
      case 3:
        bronze.SetActive(true);
        break;
    }
  }

  public void OnShareButton()
  {
    ISocialNetworkService component = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof (ISocialNetworkService));
    // Convert.ToInt32 needs the level Title to be numeric text.
    component.PostToUserPage(new CrownUserPost(lvlModel.lvlUD.score, Convert.ToInt32(lvlModel.Title), CROWN_TYPE_NAMES[_userPos]));
    onCloseButton();
  }
}
