// Stand-in for the PhotoshopFile library's image resource ids and the resources that
// ImageResourceFactory (src/PhotoshopFile/ImageResources.cs) creates: each reads its block as the PSD
// format lays it out and writes it back the same way.
using System.Collections.Generic;

namespace PhotoshopFile
{
    public enum ResourceID
    {
        ResolutionInfo = 0x03ED,
        AlphaChannelNames = 0x03EE,
        ThumbnailBgr = 0x0409,
        ThumbnailRgb = 0x040C,
        UnicodeAlphaNames = 0x0415,
        VersionInfo = 0x0421,
    }

    /// <summary>
    /// Horizontal and vertical resolution (16.16 fixed point) with their display units.
    /// </summary>
    public class ResolutionInfo : ImageResource
    {
        public override ResourceID ID { get { return ResourceID.ResolutionInfo; } }

        public double HDpi { get; set; }
        public short HResDisplayUnit { get; set; }
        public short WidthDisplayUnit { get; set; }
        public double VDpi { get; set; }
        public short VResDisplayUnit { get; set; }
        public short HeightDisplayUnit { get; set; }

        public ResolutionInfo(PsdBinaryReader reader, string name) : base(name)
        {
            HDpi = reader.ReadInt32() / 65536.0;
            HResDisplayUnit = reader.ReadInt16();
            WidthDisplayUnit = reader.ReadInt16();
            VDpi = reader.ReadInt32() / 65536.0;
            VResDisplayUnit = reader.ReadInt16();
            HeightDisplayUnit = reader.ReadInt16();
        }

        protected override void WriteData(PsdBinaryWriter writer)
        {
            writer.Write((int)(HDpi * 65536.0));
            writer.Write(HResDisplayUnit);
            writer.Write(WidthDisplayUnit);
            writer.Write((int)(VDpi * 65536.0));
            writer.Write(VResDisplayUnit);
            writer.Write(HeightDisplayUnit);
        }
    }

    /// <summary>
    /// The 28-byte thumbnail header and the compressed image after it, kept as read.
    /// </summary>
    public class Thumbnail : ImageResource
    {
        private readonly ResourceID id;

        public override ResourceID ID { get { return id; } }

        public int Format { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int WidthBytes { get; private set; }
        public int TotalSize { get; private set; }
        public short BitsPerPixel { get; private set; }
        public short Planes { get; private set; }
        public byte[] ImageData { get; private set; }

        public Thumbnail(PsdBinaryReader reader, ResourceID id, string name, int numBytes) : base(name)
        {
            this.id = id;
            Format = reader.ReadInt32();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            WidthBytes = reader.ReadInt32();
            TotalSize = reader.ReadInt32();
            reader.ReadInt32(); // compressed size: the length of ImageData
            BitsPerPixel = reader.ReadInt16();
            Planes = reader.ReadInt16();
            ImageData = reader.ReadBytes(numBytes - 28);
        }

        protected override void WriteData(PsdBinaryWriter writer)
        {
            writer.Write(Format);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(WidthBytes);
            writer.Write(TotalSize);
            writer.Write(ImageData.Length);
            writer.Write(BitsPerPixel);
            writer.Write(Planes);
            writer.Write(ImageData);
        }
    }

    /// <summary>
    /// Channel names as unpadded Pascal strings filling the block.
    /// </summary>
    public class AlphaChannelNames : ImageResource
    {
        public override ResourceID ID { get { return ResourceID.AlphaChannelNames; } }

        public List<string> ChannelNames { get; private set; }

        public AlphaChannelNames(PsdBinaryReader reader, string name, int resourceDataLength) : base(name)
        {
            ChannelNames = new List<string>();
            long end = reader.BaseStream.Position + resourceDataLength;
            while (reader.BaseStream.Position < end)
                ChannelNames.Add(reader.ReadPascalString(1));
        }

        protected override void WriteData(PsdBinaryWriter writer)
        {
            foreach (var channelName in ChannelNames)
                writer.WritePascalString(channelName, 1, 255);
        }
    }

    /// <summary>
    /// Channel names as Unicode strings filling the block.
    /// </summary>
    public class UnicodeAlphaNames : ImageResource
    {
        public override ResourceID ID { get { return ResourceID.UnicodeAlphaNames; } }

        public List<string> ChannelNames { get; private set; }

        /// <summary>
        /// The library strips the trailing null that Photoshop writes after each name and adds it
        /// back on write. This stub keeps each name as read, null included, and writes it back
        /// unchanged.
        /// </summary>
        public UnicodeAlphaNames(PsdBinaryReader reader, string name, int resourceDataLength) : base(name)
        {
            ChannelNames = new List<string>();
            long end = reader.BaseStream.Position + resourceDataLength;
            while (reader.BaseStream.Position < end)
                ChannelNames.Add(reader.ReadUnicodeString());
        }

        protected override void WriteData(PsdBinaryWriter writer)
        {
            foreach (var channelName in ChannelNames)
                writer.WriteUnicodeString(channelName);
        }
    }

    public class VersionInfo : ImageResource
    {
        public override ResourceID ID { get { return ResourceID.VersionInfo; } }

        public uint Version { get; set; }
        public bool HasRealMergedData { get; set; }
        public string WriterName { get; set; }
        public string ReaderName { get; set; }
        public uint FileVersion { get; set; }

        public VersionInfo(PsdBinaryReader reader, string name) : base(name)
        {
            Version = reader.ReadUInt32();
            HasRealMergedData = reader.ReadBoolean();
            WriterName = reader.ReadUnicodeString();
            ReaderName = reader.ReadUnicodeString();
            FileVersion = reader.ReadUInt32();
        }

        protected override void WriteData(PsdBinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(HasRealMergedData);
            writer.WriteUnicodeString(WriterName);
            writer.WriteUnicodeString(ReaderName);
            writer.Write(FileVersion);
        }
    }

    /// <summary>
    /// Any other resource: its bytes, kept as read, under the signature and id it was read with.
    /// </summary>
    public class RawImageResource : ImageResource
    {
        private readonly ResourceID id;

        public override ResourceID ID { get { return id; } }

        public byte[] Data { get; private set; }

        public RawImageResource(PsdBinaryReader reader, string signature, ResourceID id, string name, int numBytes) : base(name)
        {
            Signature = signature;
            this.id = id;
            Data = reader.ReadBytes(numBytes);
        }

        protected override void WriteData(PsdBinaryWriter writer)
        {
            writer.Write(Data);
        }
    }
}
