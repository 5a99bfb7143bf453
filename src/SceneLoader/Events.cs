namespace SceneLoader
{
    /// <summary>
    /// Wrapper class for Scene events.
    /// </summary>
	public static class Events
	{
        /// <summary>
        ///Wrapper class for loading Scene events.
        /// </summary>
        public static class SceneLoadingStarted
        {
            /// <summary>
            /// Listeners match this string, so keep it unchanged.
            /// </summary>
            public const string name = "SceneLoaderManager.SceneLoadingStarted";

            public static class Args
            {
                /// <summary>
                /// Both load events use the same keys, so one handler can read either.
                /// </summary>
                public const string sceneName = "sceneName";
                public const string prevSceneName = "prevSceneName";
            }
        }

        /// <summary>
        ///Wrapper class for loaded Scene events.
        /// </summary>
        public static class SceneLoaded
        {
            /// <summary>
            /// Raised once the new scene has loaded.
            /// </summary>
            public const string name = "SceneLoaderManager.SceneLoaded";

            public static class Args
            {
                public const string sceneName = "sceneName";
                public const string prevSceneName = "prevSceneName";
            }
        }
	}
}
