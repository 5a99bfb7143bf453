/*
 * Pairs a block generation rule with a serialized weight, exposed read-only through the
 * Probability property.
 */
using System;
using UnityEngine;
using Assets.scripts.inGame.shuffle;

namespace Assets.scripts.inGame.shuffle
{
    [Serializable]
    public class SpecialConversionRule : IRandomStruct
    {
        public BaseBlockGenerationRule generationRule;
        public float probability;
        public float Probability { get { return probability; } }
    }
}
