namespace Assets.modules.ServerApi
{
    /// <summary>
    /// One client API of the game server, registered in and looked up from the server API manager
    /// by its type.
    /// </summary>
    public interface IServerApi
    {
    }
}
