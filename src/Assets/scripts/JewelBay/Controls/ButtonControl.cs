using Assets.scripts.JewelBay.lobby.Controls;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controls
{
    /// <summary>
    /// базовый класс делегат 
    /// на который делегируется отработка кликов кнопки
    /// каждый конкретный класс реализует свое поведение при клике
    /// </summary>
    public class ButtonControl : MonoBehaviour, IButtonControl
    {
        /// <summary>
        /// обработка клика кнопки
        /// </summary>
        public virtual void Click()
        {
        }
    }
}
