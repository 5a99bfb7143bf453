/*
 * Reads and writes clipboard text on Android through static setText and getText calls on a Java
 * class.
 */
using UnityEngine;

internal class AndroidBoard : IBoard
{
	AndroidJavaClass cb = new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard");

	public void SetText(string str)
	{
		Debug.Log("Set Text At AndroidBoard: " + str);
		cb.CallStatic("setText", str);
	}

	public string GetText()
	{
		string text = cb.CallStatic<string>("getText");
		return text;
	}
}
