using System;

/// <summary>
/// An int key with a string value, editable in the inspector.
/// </summary>
[Serializable]
public class IntStringPair
{
    public int key;
    public string value;
}
