/*
 * Holds a keyboard key and an optional input button name, and IsDown reports whether either one
 * was pressed during the current frame.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem {
    /// <summary>
    /// Input key or button trigger.
    /// </summary>
    [System.Serializable]
    public class InputTrigger {
        [Tooltip("This key fires the trigger.")]
        public KeyCode key;
        [Tooltip("This button fires the trigger. The button name must be defined in your project's Input Settings.")]
        public string buttonName = string.Empty;

        public InputTrigger() {
        }

        public InputTrigger(KeyCode key) {
            this.key = key;
        }

        public InputTrigger(string buttonName) {
            this.buttonName = buttonName;
        }

        public InputTrigger(KeyCode key, string buttonName) {
            this.key = key;
            this.buttonName = buttonName;
        }

        public bool IsDown {
            get {
                // Since && binds tighter than ||, the key is always polled, while the button is
                // polled only when a name is set; a null or empty name leaves only the key able to
                // fire.
                return Input.GetKeyDown(key) || !string.IsNullOrEmpty(buttonName) && Input.GetButtonDown(buttonName);
            }
        }

    }

}
