namespace Assets.Scripts.Sound
{
    /// <summary>
    /// What the audio string of a music change rule names.
    /// </summary>
    public enum AudioStringType
    {
        playlistName,
        trackName
    }
}
