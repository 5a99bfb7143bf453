/*
 * Reads and writes clipboard text through Unity's GUIUtility system copy buffer.
 */
using UnityEngine;

class EditorBoard : IBoard
{
	public void SetText(string str)
	{
		GUIUtility.systemCopyBuffer = str;
	}

	public string GetText()
	{
		return GUIUtility.systemCopyBuffer;
	}
}
