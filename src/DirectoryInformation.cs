/*
 * Wraps a DirectoryInfo together with a GUIContent built from its name, and optionally an icon, so
 * that immediate-mode GUI code can draw the directory as a left-aligned button capped at 400
 * pixels or as a plain label.
 */
using System.IO;
using UnityEngine;

public class DirectoryInformation
{
    public DirectoryInformation(DirectoryInfo d)
    {
        di = d;
        gc = new GUIContent(d.Name);
    }
    public DirectoryInformation(DirectoryInfo d, Texture2D img)
    {
        di = d;
        gc = new GUIContent(d.Name, img);
    }
    public bool button()
    {
        TextAnchor start = GUI.skin.button.alignment;
        GUI.skin.button.alignment = TextAnchor.MiddleLeft;
        bool rez = GUILayout.Button(gc, GUILayout.MaxWidth(400));
        // GUI.skin.button is shared by every button drawn later, so the alignment is put back
        // right after this one button.
        GUI.skin.button.alignment = start;
        return rez;
    }
    public void label()
    {
        GUILayout.Label(gc);
    }
    public bool button(GUIStyle gs) { return GUILayout.Button(gc, gs); }
    public void label(GUIStyle gs) { GUILayout.Label(gc, gs); }
    public DirectoryInfo di;
    public GUIContent gc;
}
