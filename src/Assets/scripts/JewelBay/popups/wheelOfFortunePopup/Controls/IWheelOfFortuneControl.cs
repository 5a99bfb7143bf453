/*
 * Wheel contract: Setup takes the reward array, Rotate spins the wheel, and SpinCompleted passes a
 * single int.
 */
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls
{
    public interface IWheelOfFortuneControl
    {
        bool IsShadowEnabled { get; set; }

        GameObject Wheel { get; }

        void Setup( WheelReward[] rewards );

        void Rotate();

        event Action<int> SpinCompleted;
    }
}
