using UnityEngine;

namespace Assets.Modules.utils.singletone
{
    /// <summary>
    /// One shared instance of T. The first instance to wake takes the place; Instance otherwise
    /// finds a live T among the loaded objects, or makes one on its own object that is kept
    /// across scene loads. A destroyed instance is replaced the same way on the next read.
    /// Singleton&lt;MonoBehaviour&gt; holds whichever subclass woke first.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(T)) as T;
                    if (instance == null)
                    {
                        GameObject holder = new GameObject(typeof(T).Name);
                        instance = holder.AddComponent(typeof(T)) as T;
                        DontDestroyOnLoad(holder);
                    }
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this as T;
            }
        }
    }
}
