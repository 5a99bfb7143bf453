using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that may sit in a serialized class; used as a plain dictionary.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
