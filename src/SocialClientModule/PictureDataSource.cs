/*
 * Downloads a picture over WWW on the immortal coroutine runner, turns it into a centred sprite
 * and reports the outcome through one of two events. Load and LoadFromResources both end in
 * SetPicture, which raises PictureLoadingFailed for a null texture and otherwise stores the sprite
 * and its pixel size, sets IsPictureLoaded and raises PictureLoaded. A resources load reports
 * before LoadFromResources returns, so listeners must subscribe first.
 */
using System;
using System.Collections;
using Assets.Modules.utils;
using UnityEngine;

namespace SocialClientModule
{
    /// <summary>
    /// A social user's picture loaded from its URL. Made with preventPictureLoading set, it loads
    /// nothing until the owner clears PreventPictureLoading and calls Load, so a friends list does not
    /// download every picture at once.
    /// </summary>
    public class PictureDataSource : IPictureDataSource<string>
    {
        public event Action PictureLoadingFailed;
        public event Action PictureLoaded;

        public bool PreventPictureLoading { get; set; }
        /// <summary>
        /// This class only ever sets it to true; a later failed load leaves it and PictureSprite as
        /// they were.
        /// </summary>
        public bool IsPictureLoaded { get; set; }
        public string DataSource { get; set; }
        public Sprite PictureSprite { get; private set; }
        public PictureDataSize PictureSize { get; private set; }

        public PictureDataSource(string dataSource, bool preventPictureLoading)
        {
            DataSource = dataSource;
            PreventPictureLoading = preventPictureLoading;
        }

        public void SetPictureSize(PictureDataSize pictureSize)
        {
            PictureSize = pictureSize;
        }

        public void SetPictureSize(int width, int height)
        {
            SetPictureSize(new PictureDataSize { Width = width, Height = height });
        }

        public void Load(string source)
        {
            // A blocked call changes nothing and raises no event, so the owner must call Load
            // again after clearing the flag.
            if (PreventPictureLoading)
            {
                return;
            }
            DataSource = source;
            CoroutineRunner.ImmortalInstance.RunCoroutine(Download(source));
        }

        public void LoadFromResources(string path)
        {
            SetPicture(Resources.Load<Texture2D>(path));
        }

        private IEnumerator Download(string url)
        {
            WWW www = new WWW(url);
            yield return www;

            Texture2D texture = null;
            if (string.IsNullOrEmpty(www.error))
            {
                // The 2x2 size is only a start: LoadImage resizes the texture to the decoded
                // image, and a false return (bytes that are no image) counts as failure.
                texture = new Texture2D(2, 2);
                if (!texture.LoadImage(www.bytes))
                {
                    texture = null;
                }
            }
            else
            {
                // A network error is logged here and ends in the failure event, as a null texture.
                DebugConsole.Log("Picture " + url + " was not loaded: " + www.error, LogType.Warning);
            }
            SetPicture(texture);
        }

        private void SetPicture(Texture2D texture)
        {
            if (texture == null)
            {
                if (PictureLoadingFailed != null)
                    PictureLoadingFailed();
                return;
            }

            // The rect spans the whole texture with a centred pivot, so a 100x50 download gives a
            // 100x50 sprite and PictureSize.
            PictureSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            SetPictureSize(texture.width, texture.height);
            IsPictureLoaded = true;
            if (PictureLoaded != null)
                PictureLoaded();
        }
    }
}
