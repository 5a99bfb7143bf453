namespace Assets.subProjects.JewelBay.Resources.Popups.PreLosePopup.Scripts
{
    /// <summary>
    /// The Jewel Bay pre-lose popup; the buy schemes on its prefab pick their offer by its
    /// PreloseCounter.
    /// </summary>
    public class JBPreLosePopup : global::Assets.scripts.lobby.popups.PreLosePopup
    {
    }
}
