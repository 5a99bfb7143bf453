namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// Scenery of the iso field that is registered by name like any field object but takes no
    /// tiles and does not answer taps, holds or idles.
    /// </summary>
    public class BackgroundObject : IsoFieldObject
    {
        public override bool OccupyTiles
        {
            get { return false; }
        }

        public override bool IsInteractableByClick
        {
            get { return false; }
        }

        public override bool IsInteractableByHold
        {
            get { return false; }
        }

        public override bool IsInteractableByIdle
        {
            get { return false; }
        }
    }
}
