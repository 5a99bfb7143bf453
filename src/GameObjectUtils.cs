/*
 * Unity helpers for collecting components, moving a transform hierarchy to a layer and finding a
 * component by tag, logging failures to DebugConsole.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class GameObjectUtils
{

    /// <summary>
    /// Objects lacking T are logged and skipped, so the result can be shorter than the input and
    /// its indices need not match.
    /// </summary>
    public static List<T> getComponents<T>(List<GameObject> objects) where T : class
    {
        List<T> result = new List<T>();
        Type type = typeof(T);

        foreach (var obj in objects)
        {
            var component = obj.GetComponent(type);
            if (component != null)
                result.Add(component as T);
            else
                DebugConsole.Log(obj.name + " has not component " + type.Name , LogType.Error);
        }

        return result;
    }


    /// <summary>
    /// Recurses depth-first, so the root and every descendant end up on the given layer.
    /// </summary>
    public static void MoveToLayer(this Transform root, int layer)
    {
        root.gameObject.layer = layer;

        foreach (Transform child in root)
        {
            MoveToLayer(child, layer);
        }
    }

    /// <summary>
    /// Returns null, after logging, when no object has the tag or the found object lacks T.
    /// </summary>
    public static T findComponent<T>(string tag) where T : Component
    {
        GameObject guiObj = GameObject.FindWithTag(tag);
        if (guiObj == null)
        {
            DebugConsole.Log("can not find game object with tag " + tag, LogType.Error);
            return null;
        }

        T component = guiObj.GetComponent<T>();
        if (component == null)
        {
            DebugConsole.Log("game object with tag " + tag + " has not " + typeof(T).Name + " component!", LogType.Error);
            return null;
        }

        return component;
    }


}
