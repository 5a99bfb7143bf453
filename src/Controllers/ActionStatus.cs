namespace Controllers
{
    /// <summary>
    /// The status which contains result data of the completed action.
    /// </summary>
    public enum ActionStatus
    {
        /// <summary>
        /// Result of a finished action.
        /// </summary>
        Success,
        Fail
    }
}
