/*
 * Opens the shop popup at a set tab, or switches the tab if a shop popup is already on the popup
 * stack. It hides a top panel while a popup it opened itself is shown.
 */
using UnityEngine;
using Assets.scripts.JewelBay.lobby.Controls.Buttons;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using System.Collections.Generic;

public class CatsShopPopupButton : PopupButton
{

    [SerializeField]
    private int tabnum;

    [SerializeField] 
    private GameObject topPanel;

    public override void Click()
    {
        // Searches the whole stack for an open CatsShopPopup and reuses it rather than opening a
        // second one. In that case the top panel is not toggled.
        List<Popup> ss = Singleton<PopupManager>.Instance.popupStack;
        
        if (ss.Count != 0)
        {
            CatsShopPopup popup = (CatsShopPopup) ss.Find(delegate(Popup p)
                {
                    return (p as CatsShopPopup) != null;
                });
            if (popup != null)
            {
                popup.OpenTab(tabnum);
                return;
            }
        }
        OpenPopup(PopupResource, OnOpenPopup, OnClosePopup);
    }

    /// <summary>
    /// The cast is unchecked, so PopupResource must produce a CatsShopPopup.
    /// </summary>
    protected virtual void OnOpenPopup(Popup popup)
    {
        ((CatsShopPopup)popup).OpenTab(tabnum);
        topPanel.SetActive(false);
    }

    protected virtual void OnClosePopup(Popup popup)
    {
        topPanel.SetActive(true);
    }
}
