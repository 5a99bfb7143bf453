/*
 * Serializable MonoBehaviour that stores a dictionary as two parallel lists so Unity can serialize
 * it, and builds a new Dictionary from those lists on each read of DictionaryObject. Both the
 * setter and CreateDicitonary replace the lists, and CreateDicitonary also removes duplicate keys
 * and drops keys that have no matching value.
 */
using Assets.Editor.EditorHelper;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EditorHelper
{
  
    #region Dictionaries
    [System.Serializable]
    public class AbstractUnityDictionaryObject<TKey, TValue>: MonoBehaviour, IDictionaryContainer<TKey, TValue>
    {
        #region Fields
        [SerializeField]
        private List<TKey> _keys = new List<TKey>();
        [SerializeField]
        private List<TValue> _values = new List<TValue>();
        #endregion

        #region Properties
        [SerializeField]
        public virtual IDictionary<TKey, TValue> DictionaryObject
        {
            get
            {
                var res = new Dictionary<TKey, TValue>();
                // Each key is paired with the value at the key's first index, and a duplicate key
                // in _keys makes Add throw.
                for (int i = 0; i < _keys.Count; i++)
                {
                    TKey key = _keys[i];
                    res.Add(key, _values[_keys.IndexOf(key)]);
                }
                return res;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // The pairing relies on the given dictionary enumerating Keys and Values in
                // matching order.
                _keys = new List<TKey>(value.Keys);
                _values = new List<TValue>(value.Values);
            }
        }
        #endregion

        #region Methods
        public virtual void CreateDicitonary(List<TKey> keys, List<TValue> values)
        {
            if (keys == null || values == null)
            {
                return;
             
            }

            var distinctKeys = keys.Distinct();
            
            _values.Clear();
            _keys.Clear();
            foreach (var dKey in distinctKeys)
            {
                try
                {
                    // Each value is taken from the first index of its key. For keys [a, b, a, c]
                    // with values [1, 2, 3], the index of c is 3 and out of range, so c is skipped
                    // and the stored lists become [a, b] and [1, 2].
                    _values.Add(values[keys.IndexOf(dKey)]);
                }
                catch (System.Exception)
                {
                    continue;
                }
                _keys.Add(dKey);
            }
        }
        #endregion
    }
    #endregion
}
