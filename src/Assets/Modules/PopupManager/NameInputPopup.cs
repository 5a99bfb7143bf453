/*
 * Edits one dialogue Lua string variable. Init loads its current value, or a default, into the
 * input. AcceptClick writes the input back only when it is non-empty and changed, then closes the
 * popup.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Modules.PopupManager
{
	public class NameInputPopup : BaseNGUIPopup
	{
		[SerializeField]
		[Header("Input popup fields")]
		private UILabel label;

		[SerializeField]
		private UIInput input;

		private string varName;
		private string oldName = string.Empty;

		public void AcceptClick()
		{
			// Empty input keeps the popup open and writes nothing.
			if (!string.IsNullOrEmpty(input.value))
			{
				if (input.value != oldName)
				{
					DialogueLua.SetVariable(varName, input.value);
				}
				onCloseButton();
			}
		}

		public void Init(string locKey, string varname, string defaultName = "")
		{
			varName = varname;
			label.text = Localization.Get(locKey);
			input.value = DialogueLua.GetVariable(varName).AsString;
			if (string.IsNullOrEmpty(input.value))
			{
				input.value = defaultName;
			}
			// Remembered so that accepting an unchanged name skips the write.
			oldName = input.value;
			input.defaultText = defaultName;
		}
	}
}
