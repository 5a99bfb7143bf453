using System.Collections.Generic;
using UnityEngine;

namespace Google2u
{
    /// <summary>
    /// Base component whose empty virtual hooks, for adding one row of string cells and for
    /// clearing, are meant to be overridden.
    /// </summary>
    public class Google2uComponentBase : MonoBehaviour {
        public virtual void AddRowGeneric(List<string> input) {
        }

        public virtual void Clear() {
        }
    }
}
