namespace Assets.modules.ServerApi
{
    /// <summary>
    /// State of the game server session. None: not started yet. WaitingForSync: logged in, local
    /// progress is being replaced by the server's before the session counts as opened.
    /// </summary>
    public enum SessionState
    {
        None,
        Closed,
        Opening,
        Opened,
        Closing,
        WaitingForSync
    }
}
