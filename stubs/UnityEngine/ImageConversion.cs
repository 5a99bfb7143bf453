// Stand-in for the Unity engine: ImageConversion. An image file is accepted by its header (PNG or JPEG); a PNG
// gives the texture its size. Pixels are not decoded: nothing is drawn here.
using System;

namespace UnityEngine
{
	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			if (data == null || data.Length < 24)
				return false;
			bool png = data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			bool jpeg = data[0] == 0xFF && data[1] == 0xD8;
			if (png)
				tex.Allocate(BigEndian(data, 16), BigEndian(data, 20));
			return png || jpeg;
		}

		private static int BigEndian(byte[] data, int at)
		{
			return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
		}
	}
}
