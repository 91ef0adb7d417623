// Stand-in for UnityEngine.Texture and Texture2D (Unity engine textures). Nothing is drawn, so a texture is its size:
// LoadImage reads it from a PNG/JPEG header; there are no pixels to read back or encode.

namespace UnityEngine
{
	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
		}

		/// <summary>Nothing is rendered here, so there are no pixels to read.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		/// <summary>Takes the size from a PNG or JPEG header (pixels are not decoded); false for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null)
				return false;
			int w, h;
			if (ImageSize(data, out w, out h))
			{
				m_Width = w;
				m_Height = h;
				return true;
			}
			// Unity shows a red-question-mark 8x8 texture for data it cannot read.
			m_Width = 8;
			m_Height = 8;
			return false;
		}

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF)
					{
						i++;
						continue;
					}
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		/// <summary>Nothing is drawn here, so there is no image to encode: no bytes.</summary>
		public byte[] EncodeToJPG()
		{
			return new byte[0];
		}
	}
}
