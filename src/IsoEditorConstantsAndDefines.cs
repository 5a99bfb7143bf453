/*
 * Holds editor string constants for quest canvas asset names and folders, a Dialogue System
 * database reference and two enums of event names and arguments. One shared instance is created
 * lazily on first access.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class IsoEditorConstantsAndDefines : ScriptableObject
{
    public const string BASE_ASSET_NAME = "cats_quests_canvas";
    public const string CANVAS_BACKUPS_FOLDER = "QuestCanvasBackups";
    /// <summary>
    /// This literal joins CANVASES_PATH, BASE_ASSET_NAME and ".asset" by hand, so it must be edited
    /// along with them.
    /// </summary>
    public const string DEFAULT_CANVAS_PATH = "/_Project/cats_quests_canvas.asset";
    public const string CANVASES_PATH = "/_Project";
    public DialogueDatabase mainDb;

    private static IsoEditorConstantsAndDefines instance;

    public static IsoEditorConstantsAndDefines Instance 
    {
        get
        {
            if (instance == null)
            {
                // CreateInstance makes a new in-memory object rather than loading an asset, so
                // mainDb starts null until something assigns it.
                instance = ScriptableObject.CreateInstance<IsoEditorConstantsAndDefines>();
            }
            return instance;
        }
    }


    public enum eventNames 
    {
        KEY_EVENT,
        BOOST_EVENT,
        BUSINESS_EVENT,
        TIME_EVENT,
        CUSTOM_EVENT
    }
    
    public enum eventArgs 
    {
        SHOP_KEY,
        PLAY_KEY,
        SETTINGS_KEY,
        QUESTS_KEY,
        BAILER_BOOST,
        COLOR_BOMB_BOOST,
        HAMMER_BOOST
    }
}
