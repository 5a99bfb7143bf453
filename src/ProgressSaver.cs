/*
 * Debug-only UI that saves the current data under a typed name, or schedules a chosen save to be
 * loaded at the next launch.
 */
using UnityEngine;

public class ProgressSaver : MonoBehaviour
{
    [SerializeField] private SaveListWidget saveListWidget;

    public UIInput cpNameInput;

    private void Start()
    {
        // When debug tools are off, the whole object is destroyed.
        if (!DebugModel.allowDebugTools)
        {
            Destroy(gameObject);
        }
    }

    public void SaveCLick()
    {
        var dataProcessor = new AppDataProcessor();
        dataProcessor.Save(cpNameInput.value);
    }

    public void LoadCLick()
    {
        Load(saveListWidget.CurrentSelectedSave);
    }

    private void Load(string cpName)
    {
        // Nothing is loaded now: the name is stored for ProgressAppDataReplacer to apply at the
        // next start, and then the app quits.
        PlayerPrefs.SetString(ProgressAppDataReplacer.key, cpName);
        DeviceIDHelper.Reset();
        Application.Quit();
    }
}
