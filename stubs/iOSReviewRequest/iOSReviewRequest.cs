// Stand-in for the iOS store-review plug-in that src/RateUsPopup.cs calls on an iPhone. The review
// sheet belongs to the iOS store, which is not here: a request is logged and nothing is shown. The
// game only calls it when Application.platform is IPhonePlayer.
using UnityEngine;

public static class iOSReviewRequest
{
	public static void Request()
	{
		Debug.Log("iOSReviewRequest: the store review sheet is only shown on an iOS device.");
	}
}
