/*
 * Composition block whose IsOneDamagePerStep always reads false; assignments still go to the base
 * setter.
 */
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class AppleBasketBlockModel : CompositionBlockModel
    {
        public override bool IsOneDamagePerStep
        {
            get => false;
            set => base.IsOneDamagePerStep = value;
        }
    }
}
