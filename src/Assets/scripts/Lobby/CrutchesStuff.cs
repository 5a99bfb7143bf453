/*
 * Builds an invisible NGUI widget with a 2D collider that swallows taps. It is parented to the
 * popup layer unless another parent is given, and the caller owns it and must destroy it.
 */
using UnityEngine;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

namespace Assets.Scripts.Lobby
{
    public static class CrutchesStuff
    {
        /// <summary>
        /// Создаёт блокировщик, "прямоугольник невидимка".
        /// </summary>
        /// <param name="parent">Родительский объект для блокировщика.</param>
        public static UIWidget CreateBlocker(GameObject parent = null)
        {
            UIWidget blocker = null;
            blocker = NGUITools.AddChild<UIWidget>(parent == null ? Singleton<PopupManager>.Instance.PopupParent.gameObject : parent);
            blocker.gameObject.name = "CrutchBlocker";
            // A depth of 9000 draws it over widgets of lower depth. The 9000 by 9000 size gives
            // the auto-resized collider the same large area.
            blocker.depth = 9000;
            blocker.width = 9000;
            blocker.height = 9000;
            blocker.gameObject.AddComponent<BoxCollider2D>();
            blocker.autoResizeBoxCollider = true;
            blocker.ResizeCollider();
            return blocker;
        }
    }
}
