// Stand-in for the Firebase SDK's app (Firebase.FirebaseApp): the dependency check finds everything in place
// (nothing to fix on this machine) and the default app is created on first use.
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available
	}

	public sealed class FirebaseApp
	{
		private static FirebaseApp defaultInstance;

		private FirebaseApp(string name)
		{
			Name = name;
		}

		public static FirebaseApp DefaultInstance
		{
			get
			{
				if (defaultInstance == null) defaultInstance = new FirebaseApp("[DEFAULT]");
				return defaultInstance;
			}
		}

		public string Name { get; private set; }

		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
