namespace PixelCrushers.DialogueSystem.UnityGUI
{
    /// <summary>
    /// Events that can trigger an effect.
    /// </summary>
    public enum GUIEffectTrigger
    {

        /// <summary>
        /// Trigger on GameObject's OnEnable event.
        /// </summary>
        OnEnable
    }
}
