using System;

namespace DTDEditor
{
    /// <summary>
    /// DTD editor window
    /// </summary>
    [Serializable]
    public enum DTDEditorWindow
    {
        /// <summary>
        /// Editor window tabs; the value is serialized, so add new ones at the end.
        /// </summary>
        Choise,
        Analytics,
        Notifications,
    }
}
