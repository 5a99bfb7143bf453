/*
 * A static clipboard helper that creates an AndroidBoard on first use and forwards SetText and
 * GetText to it.
 */
using UnityEngine;

public class UniClipboard
{
    private static IBoard _board;

    private static IBoard board
    {
        get
        {
            if (_board == null)
            {
                _board = new AndroidBoard();
            }
            return _board;
        }
    }

    public static void SetText(string str)
    {
        // Every copy is logged before the text reaches the board.
        Debug.Log("SetText");
        board.SetText(str);
    }

    public static string GetText()
    {
        return board.GetText();
    }
}
