/*
 * Shows the centered tab's position as a label such as 2/5, updated from the center object's
 * onCenter event and checked against the children listed in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class TabNumberController : MonoBehaviour
{
    public UICenterOnChild centerObject;
    [SerializeField]
    UILabel tabNumber;

    private List<GameObject> listTabs;
    private int numTabs;
    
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
                // Numbering starts at one, and an object not in the list leaves the label
                // unchanged.
                tabNumber.text = (i + 1).ToString() + "/" + numTabs.ToString();
                break;
            }
        }
    }
}
