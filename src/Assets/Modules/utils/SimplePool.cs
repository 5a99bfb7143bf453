using System;
using System.Collections.Generic;

/// <summary>
/// Keeps released objects for reuse; GetObject hands one back, or makes a new one with the
/// factory when none is free. Safe to use from several threads.
/// </summary>
public class SimplePool
{
    private readonly Func<object> factory;
    private readonly Stack<object> free = new Stack<object>();

    public SimplePool(Func<object> factory)
    {
        this.factory = factory;
    }

    public object GetObject()
    {
        lock (free)
        {
            if (free.Count > 0)
            {
                return free.Pop();
            }
        }
        return factory();
    }

    public void ReleaseObject(object obj)
    {
        lock (free)
        {
            free.Push(obj);
        }
    }
}
