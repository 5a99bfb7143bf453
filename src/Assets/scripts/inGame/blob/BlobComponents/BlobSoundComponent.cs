/*
 * Plays a named sound at the blob's position through the AudioManager singleton's SoundController
 * when the blob begins or finishes displaying.
 */
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [AddComponentMenu("Blobs/Components/Sound")]
    public class BlobSoundComponent : BlobComponent
    {
        [SerializeField] private bool showSound;
        [SerializeField] private string showSoundName;
        [SerializeField] private bool hideSound;
        [SerializeField] private string hideSoundName;

        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);

            // Both the flag and a non-empty name are needed; a set flag with an empty name plays
            // nothing.
            if (showSound && !string.IsNullOrEmpty(showSoundName))
            {
                Singleton<AudioManager>.Instance.SoundController.Play(showSoundName, transform.position);
            }
        }

        protected override void OnFinishDisplay(Blob sender)
        {
            base.OnFinishDisplay(sender);

            if (hideSound && !string.IsNullOrEmpty(hideSoundName))
            {
                // Uses the blob's position at hide time, which can differ from where it was shown.
                Singleton<AudioManager>.Instance.SoundController.Play(hideSoundName, transform.position);
            }
        }
    }
}
