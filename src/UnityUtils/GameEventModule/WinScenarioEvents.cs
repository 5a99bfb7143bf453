/*
 * String constants naming win-scenario events and their argument keys. Each nested class pairs an
 * event name beginning with WinScenario. and an Args class holding that event's keys.
 */
namespace UnityUtils.GameEventModule
{
  public static class WinScenarioEvents
  {
    public static class Win
    {
      public const string name = "WinScenario.win";

      public static class Args
      {
        public const string lvlTitle = "lvlTitle";
        public const string episodeName = "episodeName";
        public const string currentScore = "currentScore";
        public const string currentStarCount = "currentStarCount";
        public const string isMainSeason = "isMainSeason";
        public const string isFirstLevelComplete = "isFirstLevelComplete";
        public const string moves = "moves";
        public const string difficulty = "difficulty";
        public const string startKarma = "startKarma";
        public const string questStars = "questStars";
      }
    }

    /// <summary>
    /// The next-level button and map button events carry the same three argument keys.
    /// </summary>
    public static class ClickOnNextLvlBtn
    {
      public const string name = "WinScenario.clickOnNextLvlBtn";

      public static class Args
      {
        /// <summary>
        /// These are the same key strings used in Win, so shared arguments are read under one key
        /// across these events.
        /// </summary>
        public const string lvlTitle = "lvlTitle";
        public const string currentScore = "currentScore";
        public const string currentStarCount = "currentStarCount";
      }
    }

    public static class ClickOnMapBtn
    {
      public const string name = "WinScenario.clickOnMapBtn";

      public static class Args
      {
        public const string lvlTitle = "lvlTitle";
        public const string currentScore = "currentScore";
        public const string currentStarCount = "currentStarCount";
      }
    }

    public static class WinRewards
    {
      /// <summary>
      /// Unlike the sibling names, the part after the dot starts with a capital W, so it must be
      /// matched exactly as written.
      /// </summary>
      public const string name = "WinScenario.WinRewards";

      public static class Args
      {
        /// <summary>
        /// The key string is winReward, not the field name itemId.
        /// </summary>
        public const string itemId = "winReward";
      }
    }
  }
}
