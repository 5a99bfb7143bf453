/*
 * Opens a modal IMGUI window for viewing and replacing the level's in-game data as JSON. OnClick
 * sets the shown flag and resets the window's state, and OnGUI then draws the window on each GUI
 * event until a button clears the flag. The displayed text comes from exporting the level through
 * InGameEditorFacade into a temporary LvlModel and serializing its InGame part with
 * InGameModelJsonStrategy. Replacement parses JSON through the same strategy and loads the first
 * model back through the facade.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.utils.Json;
using Assets.scripts.inGame;
using Assets.Modules.utils.singletone;
using System;
using Assets.modules.Toast;

public class ShowInGameDataButton : MonoBehaviour
{
    private bool shown;
    private string newData;
    private Vector2 scrollPosition, scrollPosition2;

    public void OnClick()
    {
        shown = true;
        newData = string.Empty;
        scrollPosition = scrollPosition2 = Vector2.zero;
    }

    void OnGUI()
    {
        if (shown)
            GUI.ModalWindow(0, new Rect(50, 50, Screen.width - 100, Screen.height - 100), InputWindow, string.Empty);
    }

    void InputWindow(int id)
    {
        GUILayout.Label("This is ingame data for your level");

        // Rebuilt on every OnGUI call, so the text always reflects the current level, but the
        // export runs on every GUI event while the window is open.
        string data = GetInGameData();

        if (GUILayout.Button("Copy ingame data"))
        {
            GUIUtility.systemCopyBuffer = data;
        }

        // Pasting loads at once and keeps the window open, unlike Replace data, which also closes
        // it.
        if (GUILayout.Button("Paste ingame data"))
        {
            ReplaceInGameData(GUIUtility.systemCopyBuffer);
        }

        scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.MaxHeight(150), GUILayout.ExpandHeight(false));
        GUILayout.TextArea(data, GUILayout.ExpandHeight(true));
        GUILayout.EndScrollView();

        GUILayout.Label("Paste another data here to replace ingame");
        scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2, GUILayout.MaxHeight(150), GUILayout.ExpandHeight(false));
        newData = GUILayout.TextArea(newData, GUILayout.ExpandHeight(true));
        GUILayout.EndScrollView();

        if (GUILayout.Button("Replace data"))
        {
            ReplaceInGameData(newData);
            shown = false;
        }

        if (GUILayout.Button("Close window"))
            shown = false;
    }

    /// <summary>
    /// Any exception, from bad JSON to a missing facade, is caught and shown as a toast instead of
    /// propagating into OnGUI. Only the first loaded model is used, and an empty result does
    /// nothing.
    /// </summary>
    void ReplaceInGameData(string newData)
    {
        try
        {
            InGameModelJsonStrategy strategy = new InGameModelJsonStrategy();
            JSONNode node = JSON.Parse(newData);
            var models = strategy.LoadModels(typeof(InGameModel), node, null);
            if (models != null && models.Count > 0)
            {
                var facade = SceneComponentProvider.GetComponent(typeof(Assets.scripts.Match3Editor.InGameEditor4.InGameEditorFacade)) as Assets.scripts.Match3Editor.InGameEditor4.InGameEditorFacade;
                facade.LoadInGame(models[0] as InGameModel);
            }
        }
        catch (Exception ex)
        {
            Toast.Log("Error parsing data: " + ex.Message, Toast.LogLevel.Error, 4);
        }
    }

    string GetInGameData()
    {
        var facede = SceneComponentProvider.GetComponent(typeof(Assets.scripts.Match3Editor.InGameEditor4.InGameEditorFacade)) as Assets.scripts.Match3Editor.InGameEditor4.InGameEditorFacade;

        // A throwaway model only carries the export; its ID and name are not serialized, only its
        // InGame part.
        LvlModel lvlModel = new LvlModel(1, "1");
        facede.ExportLevel(lvlModel);

        InGameModelJsonStrategy strategy = new InGameModelJsonStrategy();

        var obj = new JSONClass();
        var preparedModels = strategy.PrepareModels(typeof(InGameModel), new System.Collections.Generic.List<object>() { lvlModel.InGame }, obj, false);
        // If nothing is prepared, the result is an empty string, shown as an empty text area.
        if (preparedModels.Count > 0)
            return preparedModels[0].ToString();

        return string.Empty;
    }
}
