/*
 * Opens a shop popup for a boost instead of buying it directly. The popup path is read from
 * BoostsShops at the boost's index in boosts, so both lists must keep the same order; debug boosts
 * return early.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Assets.scripts.inGame.boosts;

public class PCBoostShop : BoostShop
{

  [SerializeField] List<string> BoostsShops;
  protected override void TryPurchaseBoost(Boost boost)
  {
    if (boost.IsDebugBoost)
    {
      Debug.LogWarning($"Boost: {boost.name} is debug boost, it has not been set in shop, canceling purchase to prevent exception");
      return;
    }
    int boostId = boosts.IndexOf(boost);
    string popupPath = BoostsShops[boostId];
    Singleton<PopupManager>.Instance.OpenPopup(popupPath);
  }
}
