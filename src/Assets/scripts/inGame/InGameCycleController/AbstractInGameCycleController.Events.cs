/*
 * Holds the event names and argument key strings for three in-game cycle events: entering the
 * game, the first resume and each next step. Each Args class maps a field name to its key string.
 */
namespace Assets.scripts.inGame.InGameCycleController
{
	public abstract partial class AbstractInGameCycleController
	{
		public static class Events
		{
			public static class EnterInInGame
			{
				public static string name = "enterInIngame";
				public static class Args
				{
					public static string lvlId = "lvlId";
					/// <summary>
					/// The lvlNumber key is the string "lastLvlNumber" in all three argument sets,
					/// so code reading the level number must use that key.
					/// </summary>
					public static string lvlNumber = "lastLvlNumber";
				}
			}

			public static class FirstInGameResume
			{
				public static string name = "firstInGameResume";
				public static class Args
				{
					public static string lvl = "lvl";
					public static string lvlId = "lvlId";
					public static string lvlNumber = "lastLvlNumber";
				}
			}
			
			public static class NextStep
			{
				public static string name = "nextStep";
				public static class Args
				{
					public static string lvl = "lvl";
					public static string lvlId = "lvlId";
					public static string lvlNumber = "lastLvlNumber";
					public static string count = "count";
				}
			}
		}
	}
}
