/*
 * Callback signature that takes one Usable, the same shape as the deselect delegate.
 */
namespace PixelCrushers.DialogueSystem {
    public delegate void SelectedUsableObjectDelegate(Usable usable);
}
