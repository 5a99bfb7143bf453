using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    /// <summary>
    /// Use this with the NGUI UIBarkUI component.
    /// </summary>
    [AddComponentMenu("Dialogue System/Third Party/NGUI/NGUI Bark Root")]
    public class UIBarkRoot : MonoBehaviour
    {

        public bool dontDestroyUIRootOnLoad = false; // Set true if you're not destroying this GameObject (since it has a child NGUI UIRoot).

        /// <summary>
        /// Each NGUIBarkUI will add its NGUI root object here.
        /// </summary>
        public static GameObject rootObject = null;

        public void Awake()
        {
            // Static and shared, so the most recent Awake replaces any earlier root.
            rootObject = this.gameObject;
            if (dontDestroyUIRootOnLoad)
            {
                var t = transform;
                UIRoot root = null;
                // Walks up from this object, itself included, to the first UIRoot found.
                for (; root == null && t != null; root = t.GetComponent<UIRoot>(), t = t.parent) ;
                if (root != null) DontDestroyOnLoad(root.gameObject);
            }
        }
    }
}
