// Stand-in for UniClipboard's board interface, which src/UniClipboard.cs, AndroidBoard and EditorBoard use.
interface IBoard
{
    void SetText(string str);
    string GetText();
}
