using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    /// <summary>
    /// Base of every part of the debug tools: it finds the tools provider of its debug UI, first
    /// among its parents, then in the scene, and initializes itself on Awake.
    /// </summary>
    public abstract class BaseDebugComponent : MonoBehaviour
    {
        private DebugToolsProvider _toolsProvider;

        /// <summary>
        /// Null when the scene has no provider.
        /// </summary>
        protected DebugToolsProvider toolsProvider
        {
            get
            {
                if (_toolsProvider == null)
                {
                    _toolsProvider = GetComponentInParent<DebugToolsProvider>();
                }
                if (_toolsProvider == null)
                {
                    _toolsProvider = FindObjectOfType<DebugToolsProvider>();
                }
                return _toolsProvider;
            }
        }

        private void Awake()
        {
            Init();
        }

        protected virtual void Init()
        {
        }
    }
}
