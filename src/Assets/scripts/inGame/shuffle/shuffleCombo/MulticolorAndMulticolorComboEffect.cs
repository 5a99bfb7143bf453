/*
 * An effect whose start only activates its GameObject. SendDamageEvent relays the damage moment to
 * subscribers, and DamageComboAction uses it to begin its radius wave.
 */
using System;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class MulticolorAndMulticolorComboEffect : AbstractComboEffect
    {
        protected override void StartAction()
        {
            gameObject.SetActive(true);
        }

        public event Action DamageEvent;
        public void SendDamageEvent()
        {
            if (DamageEvent != null)
                DamageEvent();
        }
    }
}
