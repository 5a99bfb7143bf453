using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    /// <summary>
    /// The dialogue manager's bark UI on NGUI: each bark and intention blob is made from its
    /// prefab under this object, so the blobs hide with it.
    /// </summary>
    public class NGUIBarkConversationUI : AbstractBarkConversationUI
    {
        public AbstractBarkIntentionBlob intentionBlobFromPrefab;

        protected override AbstractBarkBlob CreateSubtitleBlob()
        {
            return NGUITools.AddChild(gameObject, subtitleBlob.gameObject).GetComponent<AbstractBarkBlob>();
        }

        protected override AbstractBarkIntentionBlob CreateIntentionBlob()
        {
            return NGUITools.AddChild(gameObject, intentionBlob.gameObject).GetComponent<AbstractBarkIntentionBlob>();
        }

        protected override AbstractBarkIntentionBlob CreateIntentionBlobFromPrefab()
        {
            return NGUITools.AddChild(gameObject, intentionBlobFromPrefab.gameObject).GetComponent<AbstractBarkIntentionBlob>();
        }
    }
}
