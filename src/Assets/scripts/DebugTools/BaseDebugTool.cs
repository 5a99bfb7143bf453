/*
 * Base class for a debug tool. ActivateTool reports the tool to the shared toolsProvider and then
 * runs the subclass's ToolAction. CompleteAction, called directly or when a message closes,
 * reports the tool as used.
 */
using Assets.Scripts.DebugTools;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public abstract class BaseDebugTool : BaseDebugComponent
    {
        protected abstract void ToolAction();

        public void ActivateTool()
        {
            toolsProvider.OnToolActivated(this);
            ToolAction();
        }

        public virtual void OnMessageClosed()
        {
            CompleteAction();
        }

        protected virtual void CompleteAction()
        {
            toolsProvider.OnToolUsed(this);
        }
    }
}
