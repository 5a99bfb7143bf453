/*
 * Callback signature that takes one Usable argument and returns nothing.
 */
namespace PixelCrushers.DialogueSystem {
    public delegate void DeselectedUsableObjectDelegate(Usable usable);
}
