using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A file picker object for editor tools. SelectFile shows it with the files of directory that
/// match searchPattern (in Files); its view calls ChooseFile with the picked path, which hides it
/// and hands the path to the waiting callback.
/// </summary>
public class FileBrowserObject : MonoBehaviour
{
    [SerializeField]
    private string directory;

    [SerializeField]
    private string searchPattern = "*.xml";

    private Action<string> onFileSelected;

    public List<string> Files { get; private set; }

    public void SelectFile(Action<string> onFileSelected)
    {
        this.onFileSelected = onFileSelected;
        string folder = string.IsNullOrEmpty(directory) ? Application.dataPath : directory;
        Files = Directory.Exists(folder)
            ? new List<string>(Directory.GetFiles(folder, searchPattern))
            : new List<string>();
        Files.Sort();
        gameObject.SetActive(true);
    }

    public void ChooseFile(string path)
    {
        Action<string> callback = onFileSelected;
        onFileSelected = null;
        gameObject.SetActive(false);
        if (callback != null)
        {
            callback(path);
        }
    }
}
