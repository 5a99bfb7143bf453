/*
 * Fills a popup list with the checkpoint names from AppDataProcessor and remembers the one the
 * user picks.
 */
using UnityEngine;

public class SaveListWidget : MonoBehaviour
{
    [SerializeField] public UIPopupList savesPopupList;

    public string CurrentSelectedSave { get; private set; }

	void Awake()
	{
		UpdateSaveList();
	}

    public void OnListItemSelected()
    {
        // Each item is added with the save name as both label and data, so the data is the name
        // itself.
        CurrentSelectedSave = UIPopupList.current.data as string;
    }

    /// <summary>
    /// Rebuilds the list so that a save just made appears.
    /// </summary>
    public void OnMakeSaveClick()
    {
        UpdateSaveList();
    }

    private void UpdateSaveList()
    {
        savesPopupList.Clear();
        var dataProcessor = new AppDataProcessor();
        var savesList = dataProcessor.GetSavesList();
        foreach (var save in savesList)
        {
            savesPopupList.AddItem(save, save);
        }
    }
}
