using UnityEngine;

namespace Assets.scripts.inGame.boosts
{
    /// <summary>
    /// The button of a skill (boost) on the in-game panel; its toggle shows whether the skill is
    /// locked.
    /// </summary>
    public class SkillButtonView : MonoBehaviour
    {
        public UIToggle _isLockToggle;
    }
}
