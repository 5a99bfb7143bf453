/*
 * Shows the UI accent described by the hint's InGameUIMaskModel while the hint blob is displayed,
 * and hides it when the display finishes.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob.concreteBlob;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [AddComponentMenu("Blobs/Components/InGameUIAccent")]
    [RequireComponent(typeof(InGameHintBlob))]
    public class InGameUIAccentBlobComponent : BlobComponent
    {
        /// <summary>
        /// Resolved from SceneComponentProvider on each access rather than cached.
        /// </summary>
        private InGameUIAccent accent
        {
            get { return SceneComponentProvider.GetComponent(typeof(InGameUIAccent)) as InGameUIAccent; }
        }

        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);

            accent.ShowAccent(((InGameHintBlob)Blob).inGameHintModel.InGameUIMaskModel);
        }

        protected override void OnFinishDisplay(Blob sender)
        {
            base.OnFinishDisplay(sender);

            accent.HideAccent();
        }
    }
}
