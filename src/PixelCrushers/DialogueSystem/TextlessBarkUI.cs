using UnityEngine;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Bark UI that doesn't show any characters or text.
    /// </summary>
    [AddComponentMenu("Dialogue System/UI/Miscellaneous/Textless Bark UI")]
    public class TextlessBarkUI : MonoBehaviour, IBarkUI
    {

        /// <summary>
        /// Always false, so nothing ever waits for a bark shown through this UI.
        /// </summary>
        public bool IsPlaying { get { return false; } }

        public void Bark(Subtitle subtitle)
        {
        }

    }

}
