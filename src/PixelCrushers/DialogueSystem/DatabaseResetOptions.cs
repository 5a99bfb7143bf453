namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Options for what to do with the database load/reset request.
    /// </summary>
    public enum DatabaseResetOptions
    {
        /// <summary>
        /// Keep all assets that are already in the database, and merge the new database 
        /// into the existing database. This option is useful if you are using asset bundles for 
        /// downloadable content and separate databases for different chapters or episodes.
        /// </summary>
        KeepAllLoaded,

        /// <summary>
        /// Remove all custom assets, reverting the database to its default content.
        /// </summary>
        RevertToDefault
        
    }
}
