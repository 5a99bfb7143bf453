/*
 * String constants for settings events. Each nested class pairs an event name with the argument
 * key used in its payload, covering sound, panel and music.
 */
namespace Assets.scripts.gameModules.gameSettings
{
    public static class Events
    {
        public static class SettingsSound
        {
            /// <summary>
            /// These are const values, so they compile into callers; changing one requires
            /// rebuilding every assembly that uses it.
            /// </summary>
            public const string name = "Settings.Sound";

            public static class Args
            {
                public const string sound = "Sound";
            }
        }
        public static class SettingsPanel
        {
            public const string name = "Settings.Panel";

            public static class Args
            {
                public const string panel = "Panel";
            }
        }
        public static class SettingsMusic
        {
            public const string name = "Settings.Music";

            public static class Args
            {
                public const string music = "Music";
            }
        }
    }
}
