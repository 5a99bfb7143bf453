/*
 * Pairs a social user with a flag telling whether an action for that user succeeded.
 */
using UnityEngine;

namespace SocialClientModule
{
	public class UserActionResult
	{
		public ISocialUser user;
		public bool result;

		public UserActionResult()
		{
		}

		public UserActionResult(ISocialUser u, bool r)
		{
			user = u;
			result = r;
		}
	}
}
