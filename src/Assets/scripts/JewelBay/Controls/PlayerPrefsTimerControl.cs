using UnityEngine;

namespace Assets.scripts.JewelBay.Controls
{
    /// <summary>
    /// Uses the date label format but skips the Start of its base class.
    /// </summary>
    public class PlayerPrefsTimerControl : DateTimerControl
    {
        /// <summary>
        /// не вызываем базовый способ (DateTimerControl.Start) чтобы
        /// не обновлять таймер
        /// </summary>
        protected override void Start()
        {
        }
    }
}
