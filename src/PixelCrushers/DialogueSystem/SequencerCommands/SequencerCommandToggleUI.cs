/*
 * Shows or hides the NGUI dialogue UI by moving its transform. Parameter 0 is parsed as an
 * integer: 1 puts the UI at x = 0 and any other number moves it to x = -10000. The command ends at
 * once.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using PixelCrushers.DialogueSystem.NGUI;
    using UnityEngine;

    /// <summary>
    /// Shows or hides UI.
    /// </summary>
    public class SequencerCommandToggleUI : SequencerCommand
    {
        public SequencerCommandToggleUI()
        {
        }

        /// <summary>
        /// Looks the UI up through SceneComponentProvider on every access; the direct cast throws
        /// if the result has another type.
        /// </summary>
        private NGUIDialogueUI UI
        {
            get
            {
                return (NGUIDialogueUI)SceneComponentProvider.GetComponent(typeof(NGUIDialogueUI));
            }
        }
        
        public void Start()
        {
            var value = GetParameter(0);

            var pos = int.Parse(value);

            // The two-argument Vector3 constructor sets z to 0, so y and z are reset as well as x.
            UI.transform.position = new Vector3(pos == 1 ? 0 : -10000, 0);
            Stop();
        }

        public void OnDestroy()
        {
        }
    }
}
