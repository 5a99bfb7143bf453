/*
 * Two-step debug menu. The first list offers every static iso object by name. Picking one lists
 * that object's states, and picking a state applies it. The chosen object is kept in targetObject
 * between the two callbacks and cleared once the state is set.
 */
using System.Collections.Generic;
using Assets.Scripts.Lobby;

namespace Assets.Scripts.DebugTools
{
    public class IsoStaticStateChanger : BaseDebugTool
    {
        public DebugButtonsContainer buttonsContainer;
        private AbstractIsoStaticObject targetObject;

        protected override void ToolAction()
        {
            List<string> names = new List<string>();
            foreach (var field in IsoFieldController.Instance.Objects)
            {
                if(field is AbstractIsoStaticObject)
                    names.Add(field.Name);
            }

            buttonsContainer.FillAndShow(names.ToArray(), OnObjectSelected);
        }

        private void OnObjectSelected(string str)
        {
            buttonsContainer.Hide();

            var states = new List<string>();
            // The cast yields null for objects that aren't AbstractIsoStaticObject. The first list
            // only offers such objects.
            targetObject = IsoFieldController.Instance.GetIsoFieldObjectByName(str) as AbstractIsoStaticObject;
            
            foreach (var state in targetObject.StateList)
            {
                states.Add(state.name);
            }
            
            buttonsContainer.FillAndShow(states.ToArray(), OnStateSelected);
        }

        private void OnStateSelected(string state)
        {
            targetObject.SetStateByName(state, true);
            targetObject = null;
            buttonsContainer.Hide();
            CompleteAction();
        }
    }
}
