/*
 * Social network user with an id, an editable name, profile data, an install flag and a profile
 * picture source. LoadProfilePicture defaults to 64 by 64, and UpdateUserData defaults to an empty
 * id.
 */
using System;
using System.Collections.Generic;

namespace SocialClientModule
{
    public interface ISocialUser
    {
        event Action<ISocialUser> ProfilePictureLoadingComplete;

        string Id { get; }
        string Name { set; get; }
        Dictionary<string, object> ProfileData { set; get; }
        bool IsAppInstalled { set; get; }
        IPictureDataSource<string> ProfilePicture { get; }

        void UpdateUserData(string id = "");

        void LoadProfilePicture(int width = 64, int height = 64);
    }
}
