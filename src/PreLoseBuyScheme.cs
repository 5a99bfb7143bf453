/*
 * Activates the purchase scheme that matches how many times the pre-lose popup has been shown,
 * clamped to the list's bounds.
 */
using System.Collections.Generic;
using Assets.subProjects.JewelBay.Resources.Popups.PreLosePopup.Scripts;
using UnityEngine;

public class PreLoseBuyScheme : MonoBehaviour {

    [SerializeField]
    JBPreLosePopup preLosePopup;

    [SerializeField]
    List<GameObject> schemes;

	void Start () {
        // A counter of 1 picks index 0. With three schemes, a counter of 5 clamps to 2 and a
        // counter of 0 clamps to 0. An empty list still ends at index 0, and the indexing throws.
        int schemeIndex = preLosePopup.PreloseCounter - 1;
        if (schemes.Count - 1 < schemeIndex)
        {
            schemeIndex = schemes.Count - 1;
        }
        if(schemeIndex < 0)
        {
            schemeIndex = 0;
        }
        schemes[schemeIndex].SetActive(true);
    }

}
