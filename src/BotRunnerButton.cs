/*
 * Opens the bot runner popup and ignores further clicks until the popup reports it closed and
 * OnPopupClosed clears the flag.
 */
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using UnityEngine;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.Match3Editor.Popup;

public class BotRunnerButton : MonoBehaviour
{
    bool clicked;
    public void OnClick()
    {
        if (clicked)
            return;
        clicked = true;
        Singleton<PopupManager>.Instance.OpenPopup("BotRunnerPopup", null, OnPopupClosed);
    }

    void OnPopupClosed(Popup popup)
    {
        clicked = false;
    }
}
