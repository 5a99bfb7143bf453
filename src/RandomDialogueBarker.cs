/*
 * Gives a bark trigger a random conversation named prefix plus number, avoiding the name stored
 * last time in PlayerPrefs.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class RandomDialogueBarker : MonoBehaviour
{
	[SerializeField]
	private string convPrefix = "PhoneBark_";

	[SerializeField]
	private int conversationCounts = 7;

	private string ppkey;

	void Awake()
	{
		ppkey = "Last_" + convPrefix;
	}

	public void SetUpRandomConv(BarkTrigger trigger)
	{
		if (!PlayerPrefs.HasKey(this.ppkey))
		{
			// The upper bound is exclusive, so with the defaults the names run from PhoneBark_1 to
			// PhoneBark_6.
			trigger.conversation = convPrefix + Random.Range(1, conversationCounts);
			PlayerPrefs.SetString(this.ppkey, trigger.conversation);
		}
		else
		{
			string lastConv = PlayerPrefs.GetString(ppkey);
			string newConv = string.Empty;

			// Up to ten draws. If every draw repeats the last name, the repeat is kept.
			for (int i = 0; i < 10; i++)
			{
				newConv = convPrefix + UnityEngine.Random.Range(1, conversationCounts);
				if (newConv != lastConv) break;
			}

			trigger.conversation = newConv;
			PlayerPrefs.SetString(this.ppkey, newConv);
		}
	}
}
