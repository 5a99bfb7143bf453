/*
 * One selectable entry of the generator popup. SetupView records the element name and places a
 * copy of the icon under iconParent. A click raises ElementClicked with this entry when there is a
 * subscriber.
 */
using System;
using UnityEngine;
namespace Match3Editor
{
    public class AvailableForGenerationElementView : MonoBehaviour
    {
        public GameObject iconParent;
        [NonSerialized]
        public string elementName;

        public event Action<AvailableForGenerationElementView> ElementClicked;

        public void SetupView(string elementName, GameObject icon)
        {
            this.elementName = elementName;
            NGUITools.AddChild(iconParent, icon);
        }
        public void OnElementClicked()
        {
            if (ElementClicked != null)
                ElementClicked(this);
        }
    }
}
