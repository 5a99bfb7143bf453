/*
 * Loads the cell view prefab named cellViewName from the common asset bundle instead of using the
 * base prefab, and adds it as an NGUI child of the popup layer.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using AssetBundles;

namespace Assets.scripts.inGame {
    public class NGUICellViewFactory : CellViewFactory {

        public string cellViewName;

        public override CellView createCellView() {
            var cellViewPrefabObject = Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle("res",
                "Assets/_Project/Bundles/Common/wcViews/cells/" + cellViewName + ".prefab", null) as GameObject;
            Transform popupLayer = Singleton<PopupManager>.Instance.PopupParent;
            // Falls back to the first UIRoot in the scene when the popup manager has no parent
            // set.
            if (popupLayer == null) {
                popupLayer = FindObjectOfType<UIRoot>().transform;
            }

            GameObject cellViewObject = NGUITools.AddChild(popupLayer.gameObject, cellViewPrefabObject.gameObject);
            return cellViewObject.GetComponent<CellView>();
        }
    }
}
