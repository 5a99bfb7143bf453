using System.Collections.Generic;

namespace Assets.Scripts.GEManagerImpl.geModelManager.models
{
    /// <summary>
    /// Player record of an episode: whether it has been opened. Synced with Max, so an opened
    /// episode stays opened.
    /// </summary>
    [GEUserData("modelId", "modelName")]
    public class EpisodeUserData : GEUserData
    {
        public const string openedFieldName = "opened";

        private GEUDFieldNumeric _opened;

        public EpisodeUserData(EpisodeModel episode) : base(episode)
        {
            _opened = new GEUDFieldNumeric(openedFieldName, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, 1);
            fields.Add(_opened.Name, _opened);
        }

        public bool IsOpened
        {
            get { return _opened.Value != 0; }
        }

        public List<UDModification> CreateModificationsOnUnlocking()
        {
            return new List<UDModification>()
            {
                UDModification.createUDModification(typeof(EpisodeModel), Model.Id, openedFieldName, 1, null)
            };
        }
    }
}
