/*
 * Left arrow for a centered tab strip: it tracks which child of the center object is centered and,
 * on click, centers the previous one. The child list is captured once in Awake, so children added
 * later are not known.
 */
using System.Collections.Generic;
using UnityEngine;

public class RestoreLivesLeftButtonController : MonoBehaviour
{
    public UICenterOnChild centerObject;
    public GameObject tabButton;

    private List<GameObject> listTabs;
    private int numTabs;
    private int chooseIndex;
    
    void Awake()
    {
        centerObject.onCenter += onCenterChanged;
        listTabs = new List<GameObject>();
        numTabs = centerObject.transform.childCount;
        for(int i = 0; i < numTabs; i++)
        {
            listTabs.Add(centerObject.transform.GetChild(i).gameObject);
        }
    }

    void OnDestroy()
    {
        centerObject.onCenter -= onCenterChanged;
    }

    void onCenterChanged(GameObject newCenteredObject)
    {
        for(int i = 0; i < numTabs; i++)
        {
            if(newCenteredObject.Equals(listTabs[i]))
            {
                // If the centered object is not in the list, the previous index is kept.
                chooseIndex = i;
                break;
            }
        }

        // The tab button is active only while the first tab is centered.
        tabButton.SetActive((chooseIndex <= 0));
    }

    public void onClick()
    {
        // At the first tab a click does nothing.
        if(chooseIndex <= 0)
        {
            return;
        }

        chooseIndex--;
        centerObject.CenterOn(listTabs[chooseIndex].transform);
    }
}
