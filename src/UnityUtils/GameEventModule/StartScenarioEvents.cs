// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable UnusedMember.Global

#pragma warning disable 1591

namespace UnityUtils.GameEventModule
{
    /// <summary>
    /// Event names and argument keys for starting a level, the play and close buttons, user steps,
    /// level cancelling and mode starts.
    /// </summary>
    public static class StartScenarioEvents
    {
        public static class StartLvl
        {
            public const string name = "StartScenario.startLvl";
            
            public static class Args
            {
                public const string difficulty = "difficulty";
                public const string karma = "karma";
                /// <summary>
                /// Only difficulty and karma are const here; the title keys are static fields.
                /// </summary>
                public static string lvlTitle = "lvlTitle";
                public static string episodeTitle = "episodeTitle";
            }
        }
        
        public static class ClickOnPlayBtn
        {
            public static string name = "StartScenario.clickOnPlayBtn";
            
            public static class Args
            {
                public static string lvlTitle = "lvlTitle";
                public static string lvlId = "lvlId";
            }
        }
        
        public static class UserStep
        {
            /// <summary>
            /// The argument key below is the same "userStep" word used in this event's name.
            /// </summary>
            public static string name = "StartScenario.userStep";
            
            public static class Args
            {
                public static string userStep = "userStep";
            }
        }
        
        public static class ClickOnCloseBtn
        {
            public static string name = "StartScenario.clickOnCloseBtn";
            
            public static class Args
            {
                public static string lvlTitle = "lvlTitle";
            }
        }
        
        public static class LevelCancel
        {
            public const string name = "StartScenario.levelCancel";

            public static class Args
            {
                /// <summary>
                /// The field is named itemId but the key string sent is "levelCancel", so readers
                /// must look up that string.
                /// </summary>
                public const string itemId = "levelCancel";
            }
        }

        public static class StartMods
        {
            public const string name = "StartScenario.startMods";
			
            public static class Args
            {
                /// <summary>
                /// Here the itemId field carries the key "startedGame".
                /// </summary>
                public const string itemId = "startedGame";
            }
        }
    }
}
