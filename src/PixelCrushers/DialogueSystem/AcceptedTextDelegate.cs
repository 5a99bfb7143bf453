/*
 * Callback passed to ITextFieldUI.StartTextInput; it receives the accepted text.
 */
namespace PixelCrushers.DialogueSystem {
    public delegate void AcceptedTextDelegate(string text);
}
