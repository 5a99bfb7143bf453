namespace PixelCrushers.DialogueSystem.NGUI
{
    using UnityEngine;

    /// <summary>
    /// Add to a quest track control to hold its NGUI description and
    /// entry description labels.
    /// </summary>
    [AddComponentMenu("Dialogue System/Third Party/NGUI/NGUI Quest Track Template")]
    public class NGUIQuestTrackTemplate : MonoBehaviour
    {
        public UILabel description;
        public UILabel entryDescription;

        public bool ArePropertiesAssigned
        {
            get
            {
                // True only when both labels are set.
                return (description != null) &&
                    (entryDescription != null);
            }
        }
    }

}
