// Stand-in for the Facebook SDK (Facebook.Unity.AccessToken): the token of the signed-in user, given by the
// stand-in's login (FB.LogInWith...Permissions) to the local user and cleared by FB.LogOut.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions;
		}

		// Null while nobody is signed in.
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}
}
