using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    /// <summary>
    /// Root of a scene's debug tools: activators open the tools list, except while a tool is in
    /// use; a used tool hides the list. Builds without debug tools drop the whole object.
    /// </summary>
    public class DebugToolsProvider : MonoBehaviour
    {
        public DebugToolsList toolsList;

        private BaseDebugTool activeTool;

        private void Awake()
        {
            if (!DebugModel.allowDebugTools)
            {
                Destroy(gameObject);
            }
        }

        public void ActivateTools()
        {
            if (activeTool != null)
            {
                return;
            }
            toolsList.ShowMenu();
        }

        public void OnToolActivated(BaseDebugTool tool)
        {
            activeTool = tool;
        }

        /// <summary>
        /// A used tool closes the list; the list is told after it is hidden.
        /// </summary>
        public void OnToolUsed(BaseDebugTool tool)
        {
            if (activeTool == tool)
            {
                activeTool = null;
            }
            toolsList.HideMenu();
            toolsList.OnToolUsed();
        }

        public void OnCloseMenu()
        {
            activeTool = null;
            toolsList.HideMenu();
        }
    }
}
