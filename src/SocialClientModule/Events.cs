/*
 * Event name constants for social login and logout, each with a socialNet argument key. Being
 * const, they are inlined into callers when compiled.
 */
namespace SocialClientModule
{
	public static class Events
	{
		public static class SocialLogin
		{
			public const string name = "Social.Login";

			public static class Args
			{
				public const string socialNet = "socialNet";
			}
		}

		public static class SocialLogout
		{
			public const string name = "Social.Logout";

			public static class Args
			{
				public const string socialNet = "socialNet";
			}
		}
	}
}
