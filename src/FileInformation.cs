/*
 * Wraps a FileInfo with a GUIContent built from its name, and optionally an icon, so that
 * immediate-mode GUI code can draw the file as a left-aligned button or a label, mirroring the
 * directory wrapper.
 */
using System.IO;
using UnityEngine;

public class FileInformation
{
    public FileInformation(FileInfo f)
    {
        fi = f;
        gc = new GUIContent(fi.Name);
    }
    public FileInformation(FileInfo f, Texture2D img)
    {
        fi = f;
        gc = new GUIContent(fi.Name, img);
    }
    public bool button()
    {
        // The shared skin's alignment is saved and restored so that only this button is drawn
        // left-aligned.
        TextAnchor start = GUI.skin.button.alignment;
        GUI.skin.button.alignment = TextAnchor.MiddleLeft;
        bool rez = GUILayout.Button(gc, GUILayout.MaxWidth(400));
        GUI.skin.button.alignment = start;
        return rez;
    }
    public void label()
    {
        GUILayout.Label(gc);
        // Pushes any following controls in the current horizontal or vertical group to the far
        // end.
        GUILayout.FlexibleSpace();
    }

    public bool button(GUIStyle gs) { return GUILayout.Button(gc, gs); }
    public void label(GUIStyle gs) { GUILayout.Label(gc, gs); }

    public FileInfo fi;
    public GUIContent gc;
}
