/*
 * Reads and writes PSD image resources. ImageResource holds the signature, ID and name that every
 * resource shares, and Save writes that header before wrapping the subclass's WriteData output in
 * a length block followed by padding. ImageResourceFactory reads one resource header, builds the
 * matching subclass, and leaves the stream at the resource's padded end so the next read starts on
 * the following resource.
 */
using System;
using System.Globalization;

namespace PhotoshopFile
{
    /// <summary>
    /// A class that represents a single image resource in PSD.
    /// </summary>
    public abstract class ImageResource
    {
        #region Fields

        private string signature;

        #endregion
        

        #region Properties

        /// <summary>
        /// The resource ID.
        /// </summary>
        public abstract ResourceID ID { get; }

        /// <summary>
        /// The resource signature.
        /// </summary>
        public string Signature 
        {
            get { return this.signature; }
            set 
            { 
                // Any value whose length is not 4 is rejected, so Signature holds four characters
                // once set; the constructor's "8BIM" also passes through this check.
                if (value.Length != 4) throw new ArgumentException
                    (String.Format(CultureInfo.InvariantCulture, 
                    "Signature must have length of 4"));
                this.signature = value;
            }
        }

        /// <summary>
        /// The resource name.
        /// </summary>
        public string Name { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// Write the resource data to the PSD file.
        /// </summary>
        protected abstract void WriteData(PsdBinaryWriter writer);


        /// <summary>
        /// Instantiate a new image resource.
        /// </summary>
        protected ImageResource(string name)
        {
            this.Signature = "8BIM";
            this.Name = name;
        }


        /// <summary>
        /// Write the resource to a PSD file.
        /// </summary>
        public void Save(PsdBinaryWriter writer)
        {
            // Header order is signature, the ID as a 16-bit value, then the name as a Pascal
            // string with padding 2 and limit 255, mirroring the read order in
            // CreateImageResource.
            writer.WriteAsciiChars(Signature);
            writer.Write((ushort)this.ID);
            writer.WritePascalString(Name, 2, 255);

            // Taken before the length block opens, and handed to WritePadding only after the using
            // block has disposed the length writer.
            long pos = writer.BaseStream.Position;
            using (new PsdBlockLengthWriter(writer))
            {
                this.WriteData(writer);
            }
            writer.WritePadding(pos, 2);
        }


        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, 
                "{0} {1}", this.ID, this.Name);
        }
        #endregion
    }

    /// <summary>
    /// Creation of image resource.
    /// </summary>
    public static class ImageResourceFactory
    {
        public static ImageResource CreateImageResource(PsdBinaryReader reader)
        {
            string signature = reader.ReadAsciiChars(4);
            ushort id = reader.ReadUInt16();
            string name = reader.ReadPascalString(2);
            // dataLength is the unpadded size passed to the subclasses that take a length;
            // paddedLength from Util.RoundUp with 2 sets finalPos, where this resource ends in the
            // stream.
            int dataLength = (int)reader.ReadUInt32();
            int paddedLength = Util.RoundUp(dataLength, 2);
            long finalPos = reader.BaseStream.Position + paddedLength;
            
            ImageResource imageResource = null;
            ResourceID resourceId = (ResourceID)id;
            
            // Typed classes exist only for ResolutionInfo, the two thumbnail IDs,
            // AlphaChannelNames, UnicodeAlphaNames and VersionInfo. Thumbnail gets the ID so it
            // can tell the two thumbnail kinds apart, and any other ID falls to RawImageResource,
            // the only one given the signature.
            switch (resourceId)
            {
            case ResourceID.ResolutionInfo:
                imageResource = new ResolutionInfo(reader, name);
                break;
                
            case ResourceID.ThumbnailBgr:
            case ResourceID.ThumbnailRgb:
                imageResource = new Thumbnail(reader, resourceId, name, dataLength);
                break;
                
            case ResourceID.AlphaChannelNames:
                imageResource = new AlphaChannelNames(reader, name, dataLength);
                break;
                
            case ResourceID.UnicodeAlphaNames:
                imageResource = new UnicodeAlphaNames(reader, name, dataLength);
                break;
                    
            case ResourceID.VersionInfo:
                imageResource = new VersionInfo(reader, name);
                break;
                
            default:
                imageResource = new RawImageResource(reader, signature, 
                    resourceId, name, dataLength);
                break;
            }

            // Need to seek to end of resource, even if we don't explicitly load
            // sub-blocks and check expected offsets.
            if (reader.BaseStream.Position < finalPos) 
                reader.BaseStream.Position = finalPos;
            // A subclass that read less than its block has just been moved forward to finalPos;
            // one that read past it means the lengths disagree, so the resource is rejected.
            if (reader.BaseStream.Position > finalPos) throw 
                new PsdInvalidException("Corruption detected in resource.");
                
            return imageResource;
        }
    }
}
