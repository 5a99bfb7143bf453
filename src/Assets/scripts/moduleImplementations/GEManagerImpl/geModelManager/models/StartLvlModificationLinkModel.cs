namespace Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models
{
    /// <summary>
    /// Ties a level to a modification applied when the level starts (its cost).
    /// </summary>
    public class StartLvlModificationLinkModel : GEModel
    {
        public StartLvlModificationLinkModel(int id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// This link has no name field, so its identity rests on the id alone.
        /// </summary>
        public override bool HasNameField { get { return false; } }

        [ModelField("level_id")]
        public int Lvl { get; set; }

        [ModelField("modification_id")]
        public int Modification { get; set; }
    }
}
