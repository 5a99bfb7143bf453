// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad is always ready for any placement, and showing
// it writes it to the log and finishes it at once (ShowResult.Finished to the options' callback).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		// An ad finishes within Show, so none is on screen between calls.
		public static bool isShowing { get { return false; } }

		public static bool IsReady(string placementId = null)
		{
			return true;
		}

		public static void Show(string placementId = null, ShowOptions showOptions = null)
		{
			Debug.Log("Unity Ads stand-in: ad shown for placement " + (placementId ?? "(default)"));
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(ShowResult.Finished);
		}
	}
}
