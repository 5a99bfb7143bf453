namespace Assets.modules.FileManager
{
    /// <summary>
    /// Where a managed file stands: not checked yet, missing, being fetched or copied, ready.
    /// </summary>
    public enum FileStatus
    {
        Unknown,
        NotAvailable,
        Loading,
        Available
    }
}
