/*
 * Serializable reward entry for a wheel; because it is a struct, its fields are copied by value on
 * assignment.
 */
using System;

namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls
{
	[Serializable]
    public struct WheelReward
	{
        public string product;
        public bool useProductController;
        public float probabilty;
        public bool isRewardViewSprite;
        public string rewardString;
	}
}
