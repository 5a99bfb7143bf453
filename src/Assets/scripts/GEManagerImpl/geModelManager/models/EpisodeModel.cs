/*
 * Holds one episode record and its links to a season, a preceding episode and a product. Each link
 * is kept either as a raw id or as a linked model object. Each id property reads through to the
 * linked model's Id once one is set, and refuses writes while it is set. Setting Season or
 * PreviousEpisode subscribes to that model's StatusChangedEvent. When the linked model turns
 * Hidden or Removed, the handler drops the link and resets the id to -1. Every real change marks
 * the record Modified.
 */
using System;

namespace Assets.Scripts.GEManagerImpl.geModelManager.models
{
    [GEModelAttribute("user_episode")]
    public class EpisodeModel : GEModel
    {
		/// <summary>
		/// Raw ids, used only while the matching model object is null; the constructor starts them
		/// at -1 to mean no link.
		/// </summary>
		private int _SeasonId;
		private int _PreviousEpisodeId;
		private int _ProductId;
		
		private int _starsToUnlock;
		
		/// <summary>
		/// While one of these is non-null, its Id overrides the raw id above. Assigning the public
		/// fields directly skips the status check and event subscription that the Season and
		/// PreviousEpisode setters perform.
		/// </summary>
		public SeasonModel _Season;
        public EpisodeModel _PreviousEpisode;
		public ProductModel _Product;
		
        public EpisodeModel(int id, string name) : base(id, name) 
        {
			_SeasonId = -1;
			_PreviousEpisodeId = -1;
			_ProductId = -1;
		}

		[ModelFieldAttribute("season_id")]
		public int SeasonId
		{
			get
			{
					// Example: with Season linked to a model whose Id is 4, this returns 4
					// whatever _SeasonId holds.
					return Season == null ? _SeasonId : Season.Id;
			}
			set
			{
				// Writing the raw id while a Season is linked throws, so the link must be cleared
				// first. Writing the same value leaves status untouched.
				if(Season == null)
				{
					if (_SeasonId != value)
					{
						_SeasonId = value;
						status = GEMStatus.Modified;
					}
				}
				else
					throw new Exception(string.Empty);
			}
		}

		[ModelFieldAttribute("prev_episode_id")]
		public int PreviousEpisodeId
		{
			get
			{
					return PreviousEpisode == null ? _PreviousEpisodeId : PreviousEpisode.Id;
			}
			set
			{
				if(PreviousEpisode == null)
				{
					if (_PreviousEpisodeId != value)
					{
						_PreviousEpisodeId = value;
						status = GEMStatus.Modified;
					}
				}
				else
					throw new Exception(string.Empty);
			}
		}

		[ModelFieldAttribute("product_id")]
		public int ProductId
		{
			get
			{
					return Product == null ? _ProductId : Product.Id;
			}
			set
			{
				if(Product == null)
				{
					if (_ProductId != value)
					{
						_ProductId = value;
						status = GEMStatus.Modified;
					}
				}
				else
					throw new Exception(string.Empty);
			}
		}

		[ModelFieldAttribute("stars")]
		public int StarsToUnlock
		{
			get
			{
				return _starsToUnlock;
			}
			set
			{
				if (_starsToUnlock != value)
				{
					_starsToUnlock = value;
					status = GEMStatus.Modified;
				}
			}
		}

		public SeasonModel Season
		{
			get
			{
				return _Season;
			}
			set
			{
				if (_Season != value)
				{
					// A Hidden or Removed season cannot be linked; null is allowed and clears the
					// link.
					if (value != null)
						if (value.status == GEMStatus.Hidden || value.status == GEMStatus.Removed)
							throw new Exception();

					// The handler moves from the old season to the new one, so only the current
					// link can clear itself.
					if (_Season != null)
						_Season.StatusChangedEvent -= onSeasonStatusChangedEvent;
                    _Season = value;
                    status = GEMStatus.Modified;
                    if (_Season != null)
						_Season.StatusChangedEvent += onSeasonStatusChangedEvent;
				}
			}
		}

        public EpisodeModel PreviousEpisode
        {
            get
            {
                return _PreviousEpisode;
            }
            set
            {
                if (_PreviousEpisode != value)
                {
					// Same rules as Season: a Hidden or Removed episode is refused and the status
					// subscription follows the link.
					if (value != null)
						if (value.status == GEMStatus.Hidden || value.status == GEMStatus.Removed)
							throw new Exception();

					if (_PreviousEpisode != null)
						_PreviousEpisode.StatusChangedEvent -= onPreviousEpisodeStatusChangedEvent;
                    _PreviousEpisode = value;
                    status = GEMStatus.Modified;
                    if (_PreviousEpisode != null)
						_PreviousEpisode.StatusChangedEvent += onPreviousEpisodeStatusChangedEvent;
                }
            }
        }

		public ProductModel Product
		{
			get
			{
				return _Product;
			}
			set
			{
				if (_Product != value)
				{
				   // Unlike Season and PreviousEpisode, the product gets no status check and no
				   // event subscription.
				   _Product = value;
				   status = GEMStatus.Modified;
				}
			}
		}

		public EpisodeUserData EpisodeUserData
		{
			get
			{
				// Direct cast, so a UserData of another type throws InvalidCastException.
				return (EpisodeUserData)UserData;
			}
		}

		public int CalcEpisodeNumber()
		{
			// Counts links back to the episode with no PreviousEpisode. Example: for C whose
			// previous is B whose previous is A, this returns 2, and A returns 0.
			EpisodeModel next = this;
			int episodeNum = 0;
			while(next.PreviousEpisode != null)
			{
				next = next.PreviousEpisode;
				episodeNum++;
			}
			return episodeNum;
		}

		private void onSeasonStatusChangedEvent(GEModel model, GEMStatus prevStatus)
		{
			if (model.status == GEMStatus.Hidden || model.status == GEMStatus.Removed)
			{
				// The link is cleared before the id because the SeasonId setter throws while
				// Season is non-null; the same order holds for the previous episode below.
				Season = null;
				SeasonId = -1;
			}
		}

		private void onPreviousEpisodeStatusChangedEvent(GEModel model, GEMStatus prevStatus)
		{
			if (model.status == GEMStatus.Hidden || model.status == GEMStatus.Removed)
			{
				PreviousEpisode = null;
				PreviousEpisodeId = -1;
			}
		}
    }
}
