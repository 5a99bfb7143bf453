/*
 * Right arrow for a centered tab strip: it records the index of the centered child and, on click,
 * centers the next one, stopping at the last. The child list and its count come from Awake only.
 */
using System.Collections.Generic;
using UnityEngine;

public class RestoreLivesRightButtonController : MonoBehaviour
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
                chooseIndex = i;
                break;
            }
        }

        // Active only while the last tab is centered; with three tabs that is index 2.
        tabButton.SetActive((chooseIndex >= numTabs - 1));
    }

    public void onClick()
    {
        // With no tabs, numTabs - 1 is -1, so a click always returns here.
        if(chooseIndex >= numTabs - 1)
        {
            return;
        }

        chooseIndex++;
        centerObject.CenterOn(listTabs[chooseIndex].transform);
    }
}
