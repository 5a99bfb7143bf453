/*
 * Shows a text blob with localized text for a while, then hides it and ends. Parameter 0 is the
 * localization key, empty by default. Parameter 1 is the display time, 2.5 seconds by default.
 * Start instantiates the blob under the popup parent and shows the text, then WaitAndHide waits
 * and hides it. The command ends only in OnBlobHidden.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using System.Collections;
    using AssetBundles;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    /// <summary>
    /// ShowSimpleTextBlob
    /// </summary>
    public class SequencerCommandShowSimpleTextBlob : SequencerCommand
    {
        public SequencerCommandShowSimpleTextBlob()
        {
        }

        public void Start()
        {
            var localizeKey = GetParameter(0, string.Empty);
            var delay = GetParameterAsFloat(1, 2.5f);

            SimpleTextBlob blob = null;

            var blobPrefab = Singleton<CommonAssetBundleManager>.Instance.LoadResource("SimpleTextBlob.prefab") as GameObject;
            // AddChild instantiates the prefab under the popup parent; the SimpleTextBlob used
            // afterwards belongs to that copy.
            blob = NGUITools.AddChild(Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.PopupParent.gameObject,
                blobPrefab).GetComponent<SimpleTextBlob>();

            // The key is localized through DialogueManager before it is shown; the blob never sees
            // the raw key.
            var loaclizedText = DialogueManager.GetLocalizedText(localizeKey);

            blob.Show(loaclizedText);

            StartCoroutine(WaitAndHide(blob, delay));
        }

        private IEnumerator WaitAndHide(SimpleTextBlob blob, float timer)
        {
            yield return new WaitForSeconds(timer);

            blob.Hide(OnBlobHidden);
        }

        /// <summary>
        /// The blob argument is ignored; the callback only ends the command.
        /// </summary>
        private void OnBlobHidden(SimpleTextBlob whatever)
        {
            Stop();
        }
    }
}
