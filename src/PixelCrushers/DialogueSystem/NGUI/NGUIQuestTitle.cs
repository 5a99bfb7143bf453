/*
 * A component that holds one public quest title string and has no behaviour.
 */
namespace PixelCrushers.DialogueSystem.NGUI
{
    using UnityEngine;
 
    public class NGUIQuestTitle : MonoBehaviour
    {
        public string questTitle;
    }
}
