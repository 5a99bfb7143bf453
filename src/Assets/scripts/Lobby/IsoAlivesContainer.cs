/*
 * A MonoBehaviour with no members or behaviour of its own.
 */
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class IsoAlivesContainer : MonoBehaviour
    {
    }
}
