/*
 * Parameterless callback that returns a string of custom save data.
 */
namespace PixelCrushers.DialogueSystem {
    public delegate string GetCustomSaveDataDelegate();
}
