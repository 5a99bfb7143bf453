/*
 * Debug tools menu that shows and hides itself by toggling its own GameObject and hands closing to
 * toolsProvider; OnToolUsed does nothing here and is left for subclasses.
 */
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class DebugToolsList : BaseDebugComponent
    {
        public virtual void ShowMenu()
        {
            gameObject.SetActive(true);
        }
        public virtual void HideMenu()
        {
            gameObject.SetActive(false);
        }

        public virtual void Close()
        {
            toolsProvider.OnCloseMenu();
        }

        public virtual void OnToolUsed()
        {

        }
    }
}
