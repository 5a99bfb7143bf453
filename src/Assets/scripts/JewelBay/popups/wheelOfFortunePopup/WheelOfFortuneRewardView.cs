/*
 * Shows and hides the popup's intro, win and lose messages and the prize display. A win shows one
 * of three prize forms, chosen from the reward string. A string that begins with _currencyKey
 * shows a currency amount. A reward flagged for a sprite shows a sprite. Anything else shows a
 * localized label.
 */
using UnityEngine;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls;

namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup
{
	public class WheelOfFortuneRewardView : MonoBehaviour
	{

		public UILocalize _introLabel;
		public UILocalize _winLabel;
		public UILocalize _loseLabel;

		public UILocalize _rewardLabel;
		public UILocalize _prizeLabelSprite;
		public UISprite _rewardSprite;

		public UILocalize _prizeLabelCurrency;
		public UILabel _currencyRewardLabel;
		/// <summary>
		/// Prefix that marks a currency reward; the rest of the reward string is shown as the
		/// amount.
		/// </summary>
		public string _currencyKey;


		public virtual void ShowIntroMessage()
		{
			if(_introLabel != null)
			{
				ShowLabelAndSetText(_introLabel, null);
			}
		}

		public virtual void HideIntroMessage()
		{
			if(_introLabel != null)
			{
				_introLabel.gameObject.SetActive(false);
			}
		}

		public virtual void ShowWinMessage(WheelReward reward)
		{
			ShowLabelAndSetText(_winLabel, null);
			// The currency prefix test comes first, so it wins even when the reward is also
			// flagged as a sprite.
			if(reward.rewardString.StartsWith(_currencyKey))
			{
				ShowCurrencyReward(reward.rewardString);
			}
			else if(reward.isRewardViewSprite)
			{
				ShowRewardSprite(reward.rewardString);
			}
			else
			{
				ShowLabelAndSetText(_rewardLabel, reward.rewardString);
			}

		}

		public virtual void ShowLoseMessage()
		{
			ShowLabelAndSetText(_loseLabel, null);
		}

		public virtual void HideAllRewards()
		{
			// Each element is optional and is hidden only if assigned; the intro label is handled
			// separately.
			if(_winLabel != null)
			{
				_winLabel.gameObject.SetActive(false);
			}

			if(_loseLabel != null)
			{
				_loseLabel.gameObject.SetActive(false);
			}

			if(_rewardLabel != null)
			{
				_rewardLabel.gameObject.SetActive(false);
			}

			if(_prizeLabelSprite != null)
			{
				_prizeLabelSprite.gameObject.SetActive(false);
			}

			if(_rewardSprite != null)
			{
				_rewardSprite.gameObject.SetActive(false);
			}

			if(_prizeLabelCurrency != null)
			{
				_prizeLabelCurrency.gameObject.SetActive(false);
			}

			if(_currencyRewardLabel != null)
			{
				_currencyRewardLabel.gameObject.SetActive(false);
			}
		}

		protected virtual void Start()
		{

		}

		protected virtual void ShowLabelAndSetText(UILocalize labelLocalization, string messageKey)
		{
			if(labelLocalization == null)
			{
				Debug.LogError("target label is not set");
				return;
			}
			labelLocalization.gameObject.SetActive(true);
			// A null or empty key only shows the label with its current text. A non-empty key is
			// applied only if Localization knows it; otherwise the old key stays.
			if(!string.IsNullOrEmpty(messageKey))
			{
				if(Localization.Exists(messageKey))
				{
					labelLocalization.key = messageKey;
				}
				else
				{
					Debug.LogWarning(string.Format("Localization key: {0}, doesnt exists, key not set", messageKey));
				}
			}
		}

		protected virtual void ShowRewardSprite(string spriteName)
		{
			if( _rewardSprite == null)
			{
				Debug.LogError("No reward sprite");
				return;
			}

			if(string.IsNullOrEmpty(spriteName))
			{
				Debug.LogError("spriteName is null or empty");
				return;
			}

			if( _prizeLabelSprite != null)
			{
				ShowLabelAndSetText(_prizeLabelSprite, null);
			}

			_rewardSprite.gameObject.SetActive(true);
			_rewardSprite.spriteName = spriteName;

		}

		protected virtual void ShowCurrencyReward( string rewardString)
		{
			if( _currencyRewardLabel == null)
			{
				Debug.LogError("No currency label");
				return;
			}

			if(string.IsNullOrEmpty(rewardString))
			{
				Debug.LogError("rewardString is empty or null");
				return;
			}

			// Example: with _currencyKey "GOLD_", the string "GOLD_500" shows 500.
			string count = rewardString.Substring(_currencyKey.Length);

			if( _prizeLabelCurrency != null)
			{
				ShowLabelAndSetText(_prizeLabelCurrency, null);
			}
			_currencyRewardLabel.gameObject.SetActive(true);
			_currencyRewardLabel.text = count;

		}



	}
}
