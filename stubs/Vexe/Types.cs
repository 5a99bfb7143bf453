// Stand-in for the Vexe framework's runtime types that the game builds on: BaseBehaviour (the base of
// src/Vexe's CachedBehaviour), BetterBehaviour and the [Hide] inspector attribute. Vexe's own inspector
// and serializer are editor features and are not here: these are plain MonoBehaviours.
using System;
using UnityEngine;

namespace Vexe.Runtime.Types
{
    public class BaseBehaviour : MonoBehaviour
    {
    }

    public class BetterBehaviour : BaseBehaviour
    {
    }

    /// <summary>Hides a member from Vexe's inspector; it changes nothing at run time.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class HideAttribute : Attribute
    {
    }
}
