namespace Assets.modules.ServerApi
{
    /// <summary>
    /// Which progress wins when the server asks to merge device and account progress at login.
    /// </summary>
    public enum MergeDirection
    {
        NoMerge,
        UseDevice,
        UseServer
    }
}
