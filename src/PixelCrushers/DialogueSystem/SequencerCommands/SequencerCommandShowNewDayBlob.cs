/*
 * Shows a new-day blob for a while, then hides it and ends. Start loads the blob prefab and adds
 * it under the popup parent. It shows the blob and starts WaitAndHide with the delay from
 * parameter 0, 2.5 seconds by default. The command ends only when Hide reports back through
 * OnBlobHidden.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using System.Collections;
    using AssetBundles;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using UnityEngine;

    /// <summary>
    /// Shows new day blob
    /// </summary>
    public class SequencerCommandShowNewDayBlob : SequencerCommand
    {
        public SequencerCommandShowNewDayBlob()
        {
        }

        public void Start()
        {
            var delay = GetParameterAsFloat(0, 2.5f);

            NewDayBlob newDayBlob = null;

            var blobPrefab = Singleton<CommonAssetBundleManager>.Instance.LoadResource("NewDayBlob.prefab") as GameObject;
            // NGUITools.AddChild instantiates the prefab under the popup parent, and the
            // NewDayBlob component is taken from that copy, not from the loaded prefab.
            newDayBlob = NGUITools.AddChild(Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.PopupParent.gameObject,
                    blobPrefab).GetComponent<NewDayBlob>();


            newDayBlob.Show();

            StartCoroutine(WaitAndHide(newDayBlob, delay));
        }

        private IEnumerator WaitAndHide(NewDayBlob blob, float timer)
        {
            yield return new WaitForSeconds(timer);

            blob.Hide(OnBlobHidden);
        }

        /// <summary>
        /// The blob argument is ignored; the callback only ends the command.
        /// </summary>
        private void OnBlobHidden(NewDayBlob whatever)
        {
            Stop();
        }
    }
}
