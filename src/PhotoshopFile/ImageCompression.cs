namespace PhotoshopFile
{
	// Known image compression methods
	public enum ImageCompression
	{
		/// <summary>
		/// The number is the compression code stored in the file, so values must not change.
		/// </summary>
		Raw = 0,	// No compression use for the image data.
		Rle = 1,	// RLE compression use for the image data.
		Zip = 2,	// ZIP without prediction use for the image data.
		ZipPrediction = 3 // ZIP with prediction use for the image data.
	}
}
