/*
 * Wraps one Facebook user as a graph node. Parse fills the id, name, install flag, raw profile
 * data and a picture source from a response dictionary. OnGetAction passes fetched data through
 * Parse before handing it to the base handler. LoadProfilePicture starts the picture download
 * once. When the download finishes, OnProfilePictureLoaded detaches its handler, blocks further
 * loading and raises ProfilePictureLoadingComplete. Parse has to succeed before
 * LoadProfilePicture. Until then ProfilePicture is null, so the event fires at once with no
 * picture.
 */
using System;
using System.Collections.Generic;
using SocialClientModule.Helpers;

namespace SocialClientModule
{
	/// <summary>
	///     Обертка для юзера Facebook
	/// </summary>
	public class FacebookUser : FacebookGraphNode, ISocialUser
    {
		#region Events

		public event Action<ISocialUser> ProfilePictureLoadingComplete;

        #endregion

        private string pictureUrl;

        private void OnProfilePictureLoaded()
        {
            if (ProfilePicture != null)
            {
                ProfilePicture.PictureLoaded -= OnProfilePictureLoaded;
                // Blocks any further loading on this source once it has delivered its picture.
                ProfilePicture.PreventPictureLoading = true;
            }


            if (ProfilePictureLoadingComplete != null)
                ProfilePictureLoadingComplete(this);
        }

        #region Constructors

        public FacebookUser(String userId = "")
		{
			// The default "" is dropped by the ObjectId setter, so Id stays null until Parse or
			// UpdateUserData supplies a real id.
			ObjectId = userId;
			ProfileData = new Dictionary<string, object>();
		    IsAppInstalled = false;
            pictureLoadingStarted = false;
        }

		#endregion

		#region Public Methods
        private bool pictureLoadingStarted;
        public void LoadProfilePicture(int width = 64, int height = 64)
        {
            if (ProfilePicture == null)
            {
                OnProfilePictureLoaded();
                return;
            }

            // The flag is never cleared. Later calls, even after the picture has arrived or after
            // a new Parse, return here without raising the event.
            if (pictureLoadingStarted) return;
                pictureLoadingStarted = true;

            ProfilePicture.PictureLoaded += OnProfilePictureLoaded;
            ProfilePicture.PreventPictureLoading = false;
            ProfilePicture.Load(pictureUrl);
        }

        #endregion

		#region Protected Methods

		/// <summary>
		/// The result of Parse is ignored, so the base handler runs even when the data had no "id".
		/// </summary>
		protected override void OnGetAction(Dictionary<string, object> fbResult)
		{
			Parse(fbResult);
            base.OnGetAction(fbResult);

        }

		#endregion
		#region Data Methods

	    public override string ObjectId
	    {
            get { return Id; }
	        set
	        {
                // Null or empty values are ignored, so an id once set can't be blanked through
                // this setter.
                if (String.IsNullOrEmpty(value))
                    return;
                Id = value;
            }
	    }

		public override bool Parse(Dictionary<string, object> userDataDictionary)
        {
            if (userDataDictionary == null) return false;

            object idObj;
            if (!userDataDictionary.TryGetValue("id", out idObj)) return false;
            // A non-string id throws InvalidCastException. An empty id leaves the previous Id in
            // place because of the setter guard.
            ObjectId = (string)idObj;

            object nameObj;
            Name = userDataDictionary.TryGetValue("name", out nameObj) ? (string)nameObj : string.Empty;

            object isInstalledObj;
            // Counts as installed only when the key is present and true. A value that isn't a bool
            // throws.
            IsAppInstalled = userDataDictionary.TryGetValue("installed", out isInstalledObj) && (bool)isInstalledObj;

            ProfileData = userDataDictionary;

            object pic_info, pic_data, pic_url;
            // Follows "picture" to "data" to "url". Any level that isn't a Dictionary<string,
            // object> throws InvalidCastException.
            if (userDataDictionary.TryGetValue("picture", out pic_info) &&
                ((Dictionary<string, object>)pic_info).TryGetValue("data", out pic_data) &&
                ((Dictionary<string, object>)pic_data).TryGetValue("url", out pic_url))
            {
                pictureUrl = (string)pic_url;
            }

            // pictureUrl isn't reset on entry. A later Parse without a picture keeps the earlier
            // URL, and only an empty one falls back to the helper's URL for this id.
            if (String.IsNullOrEmpty(pictureUrl))
            {
                pictureUrl = FacebookSdkHelper.GetPictureURL(ObjectId);
            }
            // Each successful Parse replaces the source. A handler that LoadProfilePicture
            // attached stays on the old instance.
            ProfilePicture = new PictureDataSource(pictureUrl, true);
            return true;
        }


        /// <summary>
        /// A non-empty userId becomes this user's id before the request; an empty one refreshes the current Id.
        /// </summary>
        public void UpdateUserData(string userId="")
        {
            var id = userId;
            if (!string.IsNullOrEmpty(id)) ObjectId = id;

            Get();
		}

		#endregion

        #region Public Properties

        public string Id { get; private set; }

        public string Name { get; set; }

		public Dictionary<string, object> ProfileData { get; set; }

        public bool IsAppInstalled { get; set; }

        public IPictureDataSource<string> ProfilePicture { get; private set; }

		#endregion
	}
}
