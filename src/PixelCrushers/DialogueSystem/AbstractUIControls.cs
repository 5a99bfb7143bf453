namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// General base class for a UI panel.
    /// </summary>
    [System.Serializable]
    public abstract class AbstractUIControls
    {

        /// <summary>
        /// Show and Hide both go through this, so it is the single place that changes visibility.
        /// </summary>
        public abstract void SetActive(bool value);

        public void Show()
        {
            SetActive(true);
        }

        public void Hide()
        {
            SetActive(false);
        }
    }

}
