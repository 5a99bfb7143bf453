using System;
using UnityEngine;

namespace SocialClientModule
{
    /// <summary>
    /// Loads a picture from a source of type T and keeps it as a sprite.
    /// </summary>
    public interface IPictureDataSource<T>
    {
        event Action PictureLoadingFailed;
        event Action PictureLoaded;
        /// <summary>
        /// When true, Load should not start loading.
        /// </summary>
        bool PreventPictureLoading { get; set; }
        bool IsPictureLoaded { get; set; }
        T DataSource { get; set; }
        Sprite PictureSprite { get; }
        PictureDataSize PictureSize { get; }

        /// <summary>
        /// Set picture Size, in Facebook doesn't work
        /// </summary>
        void SetPictureSize(PictureDataSize pictureSize);
        /// <summary>
        /// Set picture Size, in Facebook doesn't work
        /// </summary>
        void SetPictureSize(int width, int height);

        /// <summary>
        /// Raises PictureLoaded or PictureLoadingFailed when done.
        /// </summary>
        void Load(T source);

        void LoadFromResources(string path);
    }
}
