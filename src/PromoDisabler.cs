/*
 * Hides this object's UISprite at startup when the build settings' promoRecord flag is set.
 */
using UnityEngine;

public class PromoDisabler : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        if (CustomBuildSettings.Instance.promoRecord)
        {
            GetComponent<UISprite>().enabled = false;
        }
    }

}
