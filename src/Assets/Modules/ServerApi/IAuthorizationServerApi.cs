namespace Assets.modules.ServerApi
{
    /// <summary>
    /// Login, logout and keep-alive of the game server session.
    /// </summary>
    public interface IAuthorizationServerApi : IServerApi
    {
        event RequestSuccessCompletedDelegate<IAuthorizationServerApi> LoginSuccessCompletedEvent;
        event RequestFailedCompletedDelegate<IAuthorizationServerApi> LoginFailedCompletedEvent;
        event RequestSuccessCompletedDelegate<IAuthorizationServerApi> PingSuccessCompletedEvent;
        event RequestFailedCompletedDelegate<IAuthorizationServerApi> PingFailedCompletedEvent;
        event RequestSuccessCompletedDelegate<IAuthorizationServerApi> LogoutSuccessCompletedEvent;

        SessionState CurrentSessionState { get; }

        /// <summary>
        /// A forced login is one the client starts by itself (session lost), not the player.
        /// </summary>
        void Login(bool isForceLogin = false);

        void Logout();
    }
}
