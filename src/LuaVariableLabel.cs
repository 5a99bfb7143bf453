/*
 * Copies a Lua variable as a string into a UI label every frame, so the label tracks changes.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class LuaVariableLabel : MonoBehaviour
{
    #region Fields

    [SerializeField] UILabel label;

    [SerializeField] string variable;

    #endregion

    #region Unity Methods

    void Update()
    {
        label.text = DialogueLua.GetVariable(variable).AsString;
    }

    #endregion
}
