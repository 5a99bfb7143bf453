using UnityEngine;

namespace Assets.scripts.JewelBay.lobby
{
    /// <summary>
    /// Makes the view of one resource, named _resourceName, from its prefab.
    /// </summary>
    public class ResourceViewFactory : MonoBehaviour
    {
        public string _resourceName;

        [SerializeField]
        private ResourceView resourceViewPrefab;

        /// <summary>
        /// The view is made active under parent and shows amount; labelColor, when given, tints its
        /// label. The map picks the factory by resourceName, so this factory's prefab serves it.
        /// </summary>
        public ResourceView CreateResourceView(string resourceName, Transform parent, int amount, Color? labelColor)
        {
            ResourceView view = NGUITools.AddChild(parent.gameObject, resourceViewPrefab.gameObject).GetComponent<ResourceView>();
            view.ResourceCount = amount;
            if (labelColor.HasValue)
            {
                view.SetLabelColor(labelColor.Value);
            }
            view.gameObject.SetActive(true);
            return view;
        }
    }
}
