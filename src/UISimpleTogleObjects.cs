/*
 * On Toggle, activates every object in activate and deactivates every object in deactivate through
 * NGUITools, skipping nulls. It does nothing while the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISimpleTogleObjects : MonoBehaviour
{
    public List<GameObject> activate;
    public List<GameObject> deactivate;

    public void Toggle()
    {
        bool state = true;

        if (enabled)
        {
            for (int i = 0; i < activate.Count; ++i) Set(activate[i], state);
            for (int i = 0; i < deactivate.Count; ++i) Set(deactivate[i], !state);
        }
    }

    void Set(GameObject go, bool state)
    {
        if (go != null)
        {
            NGUITools.SetActive(go, state);
        }
    }
}
