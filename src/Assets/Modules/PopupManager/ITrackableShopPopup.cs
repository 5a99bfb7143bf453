namespace Assets.Modules.PopupManager
{
    /// <summary>
    /// A shop popup that reports to analytics where it was opened from.
    /// </summary>
    public interface ITrackableShopPopup
    {
        void InitShopTracking(string shopContext);
    }
}
