using UnityEngine;

namespace Assets.scripts.lobby.popups.bonusCharacterViewFactory
{
    /// <summary>
    /// The character shown in the popups of a bonus level; made by BonusCharacterViewFactory.
    /// </summary>
    public class BonusCharacterView : MonoBehaviour
    {
    }
}
