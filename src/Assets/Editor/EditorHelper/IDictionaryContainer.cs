using System.Collections.Generic;

namespace Assets.Editor.EditorHelper
{
    /// <summary>
    /// A dictionary kept in a form the inspector can edit and save.
    /// </summary>
    public interface IDictionaryContainer<TKey, TValue>
    {
        IDictionary<TKey, TValue> DictionaryObject { get; set; }

        /// <summary>
        /// Pairs keys[i] with values[i].
        /// </summary>
        void CreateDicitonary(List<TKey> keys, List<TValue> values);
    }
}
