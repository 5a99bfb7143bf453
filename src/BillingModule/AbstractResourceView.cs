/*
 * Empty MonoBehaviour base type that lets all resource views be held in one list.
 */
using UnityEngine;

namespace BillingModule
{
    public abstract class AbstractResourceView :  MonoBehaviour
    {
    }
}
