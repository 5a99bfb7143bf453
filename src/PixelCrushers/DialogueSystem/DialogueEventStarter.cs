using UnityEngine;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Base type for dialogue event starters. Provides the once setting.
    /// </summary>
    public class DialogueEventStarter : MonoBehaviour
    {

        public bool once = false;

        protected void DestroyIfOnce()
        {
            // Destroy removes only this component, not its GameObject, and Unity does it at the
            // end of the frame.
            if (once) Destroy(this);
        }

    }
}
