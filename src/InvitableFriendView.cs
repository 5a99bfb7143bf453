/*
 * Presents a row's toggle state as its Selected flag.
 */
using UnityEngine;

public class InvitableFriendView : NGUISocialPlayerView
{
    public UIToggle Toggle;
    public bool Selected
    {
        get { return Toggle.value; }
        set { Toggle.value = value; }
    }
}
