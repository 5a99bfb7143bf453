using System;

namespace DTDEditor
{
    /// <summary>
    /// Platform configs for analytics, notifications
    /// </summary>
    [Serializable]
    public enum DTDPlatform
    {
        /// <summary>
        /// Serialized value; add new platforms at the end.
        /// </summary>
        Android,
        iOS,
        MacOS,
        Windows,
        WebGL,
        WinStore
    }
}
