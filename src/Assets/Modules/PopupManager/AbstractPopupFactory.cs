/*
 * Declares the MonoBehaviour contract for creating a popup prefab by name under a parent,
 * reporting the result through success or failure callbacks.
 */
using System;
using UnityEngine;

namespace Assets.modules.PopupManager
{
    public abstract class AbstractPopupFactory : MonoBehaviour
    {
        public abstract void CreatePopup(string popupPrefabName, Transform parent, Action<Popup> onPopupSuccessCreatedCallback, Action<string> onPopupFailedCreatedCallback, float instantiateDelay);
    }
}
