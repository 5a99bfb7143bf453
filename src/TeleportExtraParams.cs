/*
 * At start, passes the optional hide and appear transforms to the parent's TeleportInCell and
 * TeleportOutCell; an unset field leaves that component untouched.
 */
using UnityEngine;

public class TeleportExtraParams : MonoBehaviour
{
    public Transform hideTransform;
    public Transform appearTransform;

    private void Start()
    {
        if (hideTransform != null)
        {
            transform.parent.GetComponent<TeleportInCell>().transformToHide = hideTransform;
        }
        if (appearTransform != null)
        {
            transform.parent.GetComponent<TeleportOutCell>().transformToAppear = appearTransform;
        }

    }

}
