namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Root UI class that must have methods to show & hide the GUI.
    /// </summary>
    [System.Serializable]
    public abstract class AbstractUIRoot
    {

        /// <summary>
        /// Implementations decide what showing the whole UI involves.
        /// </summary>
        public abstract void Show();
        public abstract void Hide();

    }

}
