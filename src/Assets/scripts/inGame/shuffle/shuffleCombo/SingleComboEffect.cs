/*
 * An effect whose ApplyAction call signals the moment the owning combo action should convert or
 * damage.
 */
using System;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class SingleComboEffect : AbstractComboEffect
    {
        public event Action<SingleComboEffect> ApplyActionEvent;
        public void ApplyAction()
        {
            if (ApplyActionEvent != null)
                ApplyActionEvent(this);
        }
    }
}
