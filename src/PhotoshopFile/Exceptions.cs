using System;

namespace PhotoshopFile
{
    /// <summary>
    /// The PSD is corrupt or not written in the correct format.
    /// </summary>
    [Serializable]
    public class PsdInvalidException : Exception
    {
        public PsdInvalidException()
        { }
        
        /// <summary>
        /// ImageResourceFactory throws this when a resource parser reads past the block's declared
        /// end.
        /// </summary>
        public PsdInvalidException(string message) 
            : base(message)
        { }
    }
    
    /// <summary>
    /// PackBits RLE compression engine encountered corrupt data.
    /// </summary>
    [Serializable]
    public class RleException : Exception
    {
        public RleException()
        { }

        public RleException(string message) 
            : base(message)
        { }
    }
}
