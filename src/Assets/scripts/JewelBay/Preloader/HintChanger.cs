/*
 * Cycles a label through localized hints in a shuffled order, changing every _hintChangingPeriod
 * seconds for as long as the object lives. Each key is _hintName followed by a number from 1 to
 * _hintsCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.scripts.JewelBay.Preloader
{
    public class HintChanger : MonoBehaviour
    {
        private int _currentHint = 0;
        [SerializeField]
        private UILabel _label = null;

        [SerializeField]
        private string _hintName = "common_hint";

        [SerializeField]
        private int _hintsCount = 4;
        [SerializeField]
        private float _hintChangingPeriod = 3f;

        private List<int> _hints = new List<int>();

        void Start()
        {
            // Seeds Unity's global random generator from the hash of the current time.
            UnityEngine.Random.InitState(DateTime.Now.GetHashCode());
            for (int i = 1; i <= _hintsCount; i++) _hints.Add(i);
            _hints = CDRandom.ShaffleArray(_hints);
            StartCoroutine(UpdateHint());
        }

        private IEnumerator UpdateHint()
        {
            while (true)
            {
                _label.text = Localization.Get(_hintName+_hints[_currentHint]);
                // Wraps after the last hint, repeating the same shuffled order.
                _currentHint = (_currentHint + 1) % _hintsCount;
                yield return new WaitForSeconds(_hintChangingPeriod);
            }
        }
    }
}
