// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable UnusedMember.Global

#pragma warning disable 1591

namespace UnityUtils.GameEventModule
{
    /// <summary>
    /// Event names and argument keys for the boost click and boost use events; both Args classes
    /// hold identical key strings.
    /// </summary>
    public static class BoostEvents
    {
        public static class BoostClick
        {
            public const string name = "BoostSwitcher.boostClick";
            
            public static class Args
            {
                /// <summary>
                /// These keys are static fields, not const, so they can't appear where a constant
                /// is required, such as switch cases or attribute arguments.
                /// </summary>
                public static string boostName = "boostName";
                public static string lvlTitle = "lvlTitle";
                public static string isPreInGameBoost = "isPreInGameBoost";
                public static string isAutoActivatedBoost = "isAutoActivatedBoost";
            }
        }        
        
        public static class BoostUsing
        {
            /// <summary>
            /// A payload built with BoostClick's keys reads the same with these keys, since the
            /// strings match.
            /// </summary>
            public const string name = "BoostSwitcher.boostUsing";
            
            public static class Args
            {
                public static string boostName = "boostName";
                public static string lvlTitle = "lvlTitle";
                public static string isPreInGameBoost = "isPreInGameBoost";
                public static string isAutoActivatedBoost = "isAutoActivatedBoost";
            }
        }

    }
}
