using System;

namespace Assets.Scripts.GEManagerImpl.geModelManager.models
{
    /// <summary>
    /// Сезон карты: набор эпизодов. Основной сезон (IsMain) образует главную карту, остальные
    /// открываются из эпизода, на который указывает Episode.
    /// </summary>
    [GEModelAttribute("season")]
    public class SeasonModel : GEModel
    {
        /// <summary>
        /// The raw id is used only while no Episode is linked; -1 means none.
        /// </summary>
        private int _EpisodeId;
        private bool _isMain;
        private bool _isActive;

        public EpisodeModel _Episode;

        public SeasonModel(int id, string name) : base(id, name)
        {
            _EpisodeId = -1;
        }

        [ModelFieldAttribute("is_main")]
        public bool IsMain
        {
            get
            {
                return _isMain;
            }
            set
            {
                if (_isMain != value)
                {
                    _isMain = value;
                    status = GEMStatus.Modified;
                }
            }
        }

        [ModelFieldAttribute("is_active")]
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    status = GEMStatus.Modified;
                }
            }
        }

        [ModelFieldAttribute("episode_id")]
        public int EpisodeId
        {
            // A linked Episode's Id takes precedence over the stored raw id.
            get
            {
                return Episode == null ? _EpisodeId : Episode.Id;
            }
            set
            {
                // As in EpisodeModel, the raw id can be set only while no Episode is linked.
                if (Episode == null)
                {
                    if (_EpisodeId != value)
                    {
                        _EpisodeId = value;
                        status = GEMStatus.Modified;
                    }
                }
                else
                    throw new Exception(string.Empty);
            }
        }

        /// <summary>
        /// Эпизод, из которого открывается сезон; null у корневых сезонов.
        /// </summary>
        public EpisodeModel Episode
        {
            get
            {
                return _Episode;
            }
            set
            {
                if (_Episode != value)
                {
                    if (value != null)
                        if (value.status == GEMStatus.Hidden || value.status == GEMStatus.Removed)
                            throw new Exception();

                    if (_Episode != null)
                        _Episode.StatusChangedEvent -= onEpisodeStatusChangedEvent;
                    _Episode = value;
                    status = GEMStatus.Modified;
                    if (_Episode != null)
                        _Episode.StatusChangedEvent += onEpisodeStatusChangedEvent;
                }
            }
        }

        /// <summary>
        /// Same season by id, so a season built from its id and name matches the loaded one.
        /// </summary>
        public bool Equal(SeasonModel season)
        {
            return season != null && season.Id == Id;
        }

        private void onEpisodeStatusChangedEvent(GEModel model, GEMStatus prevStatus)
        {
            if (model.status == GEMStatus.Hidden || model.status == GEMStatus.Removed)
            {
                // Order matters: the EpisodeId setter throws while an episode is still linked.
                Episode = null;
                EpisodeId = -1;
            }
        }
    }
}
