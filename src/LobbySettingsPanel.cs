/*
 * Hides the lobby settings panel while the dialogue UI or the image selection UI is on screen, and
 * shows it again when they close.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.NGUI;
using UnityEngine;

public class LobbySettingsPanel : MonoBehaviour {


    void Start() {
        // Subscriptions are made only for the sources present at Start.
        var uiRoot = (DialogueManager.Instance.DialogueUI as NGUIDialogueUI).UIRoot as NGUIUIRoot;
        if (null != uiRoot){
            uiRoot.UIShowing += Hide;
            uiRoot.UIHidden += Show;
        }
        
        if (ImageSelectUI.instance != null){
            ImageSelectUI.instance.SelectUIShown += SelectUIShown;
            ImageSelectUI.instance.SelectUIHidden += SelectUIHidden;
        }
    }

    private void SelectUIHidden(ImageSelectUI obj)
    {
        //if there's active conv, dialogue system will open Ui items after conv exit
        if (false == DialogueManager.Instance.IsConversationActive)
            Show();
    }

    private void SelectUIShown(ImageSelectUI obj)
    {
        Hide();
    }

    void OnDestroy() {
        // Each link in the chain is checked because any of them may already be gone during
        // teardown.
        if (DialogueManager.Instance != null){
            var dialogUI = DialogueManager.Instance.DialogueUI as NGUIDialogueUI;
            if (dialogUI != null){
                var uiRoot = dialogUI.UIRoot as NGUIUIRoot;
                if (null != uiRoot) {
                    uiRoot.UIShowing -= Hide;
                    uiRoot.UIHidden -= Show;
                }
            }
        }

        if (ImageSelectUI.instance != null){
            ImageSelectUI.instance.SelectUIShown -= SelectUIShown;
            ImageSelectUI.instance.SelectUIHidden -= SelectUIHidden;
        }
    }

    /// <summary>
    /// The overloads that take an ImageSelectUI only forward to the parameterless ones, so either
    /// signature can be bound as a handler.
    /// </summary>
    void Show(ImageSelectUI ui = null) {
        Show();
    }
    void Show() {
        gameObject.SetActive(true);
    }

    void Hide(ImageSelectUI ui = null) {
        Hide();
    }
    void Hide() {
        gameObject.SetActive(false);
    }
}
