namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Base class that defines a UI panel show a quick-time event for partner responses.
    /// </summary>
    [System.Serializable]
    public abstract class AbstractUIQTEControls : AbstractUIControls
    {

        /// <summary>
        /// index selects which indicator to show or hide.
        /// </summary>
        public abstract void ShowIndicator(int index);
        public abstract void HideIndicator(int index);
        public abstract bool AreVisible { get; }

    }

}
