/*
 * A preview slot that adds a given element layout as its child and raises Selected with itself on
 * click. GetView returns the View of the first child BlockModel found, or an empty string if there
 * is none.
 */
using UnityEngine;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame;

public class GeneratedElementPreview : MonoBehaviour {
    public event System.Action<GeneratedElementPreview> Selected;

    public void SetLayout(Assets.scripts.Match3Editor.InGameEditor4.ElementLayout v) {
        NGUITools.AddChild(gameObject, v.gameObject);
    }

    public void OnClick() {
        if (Selected != null) {
            Selected(this);
        }
    }

    public string GetView() {
        var provider = GetComponentInChildren<MonoBehavioursModelProvider>();
        if (provider != null) {
            var model = provider.GetModel(typeof(BlockModel)) as BlockModel;
            if (model != null) {
                return model.View;
            }
        }
        return string.Empty;
    }
}
