/*
 * Tag wraps a string in a serializable class. The extension methods turn a List<Tag> into strings,
 * copy it, or search it by string value.
 */
using System.Collections.Generic;

[System.Serializable]
public class Tag
{
    public Tag(string val)
    {
        value = val;
    }
    
    public string value = string.Empty;
    
    
    /// <summary>
    /// Reads t.value, so converting a null Tag throws NullReferenceException.
    /// </summary>
    public static implicit operator string(Tag t)
    {
        return t.value;
    }
}

public static class TagExtension
{
    public static List<string> ToStringList(this List<Tag> tags)
    {
        var ret = new List<string>();
        foreach (var t in tags)
        {
            ret.Add((string)t);
        }
        return ret;
    }
    public static List<Tag> MakeCopy(this List<Tag> tags)
    {
        var ret = new List<Tag>(tags.Count);
        for (int i = 0; i < tags.Count; i++)
        {
            // tags[i] becomes a string through the implicit conversion, so every copy is a new Tag
            // with the same value.
            ret.Add(new Tag(tags[i]));
        }

        return ret;
    }

    public static bool Contains(this List<Tag> tags, string val)
    {
        foreach (var t in tags)
        {
            if ((string)t == val)
            {
                return true;
            }
        }

        return false;
    }
}
