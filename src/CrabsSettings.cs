/*
 * Exposes two crab settings through NGUI widgets: a number typed into an input field, and the set
 * of checked generation toggles reported as their indices.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrabsSettings : MonoBehaviour
{
    [SerializeField]
    private UIInput movesInput;
    [SerializeField]
    private List<UIToggle> generationVariants;

    /// <summary>
    /// int.Parse throws when the field holds anything but an integer.
    /// </summary>
    public int MaxOnGrid
    {
        get
        {
            return int.Parse(movesInput.value);
        }
        set
        {
            movesInput.value = value.ToString();
        }
    }
    /// <summary>
    /// The getter returns indices of checked toggles, so [on, off, on] gives [0, 2]. The setter
    /// unchecks all toggles, then checks the listed indices, ignoring any at or beyond the toggle
    /// count.
    /// </summary>
    public List<int> GenerationVariants
    {
        get
        {
            var res = new List<int>();
            for (int i = 0; i < generationVariants.Count; i++)
            {
                if (generationVariants[i].value)
                {
                    res.Add(i);
                }    
            }
            return res;
        }
        set
        {
            foreach (var toggle in generationVariants)
            {
                toggle.value = false;
            }
            for (int i = 0; i < value.Count; i++)
            {
                if (value[i] < generationVariants.Count)
                {
                    generationVariants[value[i]].value = true;
                }    
            }
        }
    }
}
