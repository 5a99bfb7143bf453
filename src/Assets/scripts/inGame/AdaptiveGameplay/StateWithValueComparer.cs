using Assets.Scripts.inGame;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
    /// <summary>
    /// Orders by value from highest to lowest; a null argument throws.
    /// </summary>
    public class StateWithValueComparer : Comparer<StateWithValue>
    {
        /// <summary>
        /// Sort by statewithvalue value
        /// </summary>
        /// <param name="x">first state</param>
        /// <param name="y">second state</param>
        /// <returns>comparison result</returns>
        public override int Compare(StateWithValue x, StateWithValue y)
        {
            return -x.value.CompareTo(y.value);
        }
    }
}
