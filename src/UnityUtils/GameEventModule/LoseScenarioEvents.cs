// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable UnusedMember.Global

#pragma warning disable 1591

namespace UnityUtils.GameEventModule
{
    /// <summary>
    /// Event names and argument keys for the lose scenario; each nested class pairs an event name
    /// with its own Args keys.
    /// </summary>
    public static class LoseScenarioEvents
    {
        /// <summary>
        /// This reason key is not tied to any event name in this class.
        /// </summary>
        public static class Args
        {
            public static string reason = "reason";
        }
        
        public static class Lose
        {
            public const string name = "LoseScenario.lose";
            
            public static class Args
            {
                /// <summary>
                /// Const and static keys are mixed, so only the first three can serve as
                /// compile-time constants.
                /// </summary>
                public const string difficulty = "difficulty";
                public const string startKarma = "startKarma";
                public const string questStars = "questStars";
                public static string lvlTitle = "lvlTitle";
                public static string episodeName = "episodeName";
                public static string currentScore = "currentScore";
                public static string progress = "progress";
            }
        }
        
        public static class PrematureExit
        {
            /// <summary>
            /// Same keys as Lose except episodeName.
            /// </summary>
            public const string name = "LoseScenario.prematureExit";
            
            public static class Args
            {
                public const string difficulty = "difficulty";
                public const string startKarma = "startKarma";
                public const string questStars = "questStars";
                public static string lvlTitle = "lvlTitle";
                public static string currentScore = "currentScore";
                public static string progress = "progress";

            }
        }
        
        public static class ClickOnCloseBtnOnPreLosePopup
        {
            /// <summary>
            /// The event name here is a static field rather than a const.
            /// </summary>
            public static string name = "LoseScenario.clickOnCloseBtnOnPreLosePopup";
            
            public static class Args
            {
                public static string lvlTitle = "lvlTitle";
                public static string currentScore = "currentScore";
            }
        }
        
        public static class ClickOnReplayBtnOnLosePopup
        {
            /// <summary>
            /// The event string drops "OnLosePopup" from the class name, so logs show
            /// "LoseScenario.clickOnReplayBtn".
            /// </summary>
            public static string name = "LoseScenario.clickOnReplayBtn";
            
            public static class Args
            {
                public static string lvlTitle = "lvlTitle";
                public static string currentScore = "currentScore";
            }
        }
        
        public static class ClickOnExitBtnOnLosePopup
        {
            /// <summary>
            /// Likewise the string is "LoseScenario.clickOnExitBtn", shorter than the class name.
            /// </summary>
            public static string name = "LoseScenario.clickOnExitBtn";
            
            public static class Args
            {
                public static string lvlTitle = "lvlTitle";
                public static string currentScore = "currentScore";
            }
        }
        
    }
}
