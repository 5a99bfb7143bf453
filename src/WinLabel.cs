/*
 * Switches which reward display object is shown: UpdateCurrentObject deactivates the previously
 * shown object before activating the new one. SetReward puts a texture on prizeObject at its
 * native size and anchors it rewardOffset pixels from the left.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls;

public class WinLabel : MonoBehaviour
{
	public UILabel winLabel;
	public GameObject prizeObject;
	public UILabel prizeLabel;
	public UILabel goldRewardObject; 

	public int rewardOffset = 51;
	private GameObject _currentObject;

	public void UpdateReward(WheelReward reward)
	{
		Debug.LogError("WOW, are we actually using it? UPDATE ME");
	}

	private bool CheckIfRewardIsGold(WheelReward reward)
	{
		bool result = false;
		Debug.LogError("WOW, are we actually using it? UPDATE ME");
		return result;
	}

	private void SetGoldReward(WheelReward reward)
	{
		Debug.LogError("WOW, are we actually using it? UPDATE ME");
		winLabel.gameObject.SetActive(true);
		UpdateCurrentObject(goldRewardObject.transform.parent.gameObject);
		goldRewardObject.text = Regex.Match(reward.ToString(),@"\d+").Value;
		Debug.Log(reward.ToString());
		Debug.Log(Regex.Match(reward.ToString(),@"\d+").Value);
	}

	private void SetMultipleRewards(Texture[] textures)
	{
		winLabel.gameObject.SetActive(false);
		UpdateCurrentObject(prizeLabel.gameObject);
	}

	private void SetReward(Texture t)
	{
		winLabel.gameObject.SetActive(true);
		UpdateCurrentObject(prizeObject);
		UITexture texture = prizeObject.GetComponent<UITexture>();
		if(texture == null)
		{
			Debug.LogError("UITexture not found on prizeObject");
			return;
		}
		texture.mainTexture = t;
		texture.width = t.width;
		texture.height = t.height;

		// The right anchor offset is the left offset plus the texture width; for example, 51 and a
		// 100-pixel-wide texture give 151.
		texture.leftAnchor.absolute = rewardOffset;
		texture.rightAnchor.absolute = texture.leftAnchor.absolute + t.width;
	}

	/// <summary>
	/// Remembers the object it activates so the next call can hide it. An object must be passed,
	/// since it is activated without a null check.
	/// </summary>
	private void UpdateCurrentObject(GameObject o)
	{
		if(_currentObject != null)
		{
			_currentObject.SetActive(false);
		}
		_currentObject = o;
		_currentObject.SetActive(true);
	}
}
