/*
 * A palette block that, when clicked, sends the BlockModel from its model provider to the popup,
 * which appends it to each selected column.
 */
using UnityEngine;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame;

namespace Assets.scripts.Match3Editor.Popup {
    public class GenerationQueuesBlock:MonoBehaviour {
        [SerializeField] MonoBehavioursModelProvider modelProvider;
        [SerializeField] GenerationQueuesPopup popup;

        public void OnClick() {
            popup.AddModelToCurrent(modelProvider.GetModel(typeof(BlockModel)) as BlockModel);
        }
    }
}
