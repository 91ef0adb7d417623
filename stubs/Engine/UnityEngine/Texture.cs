// Stand-in for UnityEngine.Texture and Texture2D (Unity engine textures). Pixels are kept in memory (nothing is drawn);
// LoadImage reads the size from a PNG/JPEG header; EncodeToPNG/EncodeToJPG write real images of the pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
		public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
	}

	public sealed class Texture2D : Texture
	{
		private TextureFormat m_Format;
		private Color32[] m_Pixels;

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
			: this(width, height, format, mipmap)
		{
		}

		public TextureFormat format { get { return m_Format; } }
		public int mipmapCount { get { return 1; } }

		private Color32[] Pixels()
		{
			if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height)
			{
				m_Pixels = new Color32[Math.Max(m_Width * m_Height, 0)];
				for (int i = 0; i < m_Pixels.Length; i++)
					m_Pixels[i] = new Color32(0, 0, 0, 255);
			}
			return m_Pixels;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
				return Color.clear;
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return Pixels()[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			Pixels()[y * m_Width + x] = color;
		}

		public Color[] GetPixels()
		{
			Color32[] p = Pixels();
			Color[] r = new Color[p.Length];
			for (int i = 0; i < p.Length; i++)
				r[i] = p[i];
			return r;
		}

		public void SetPixels(Color[] colors)
		{
			Color32[] p = Pixels();
			for (int i = 0; i < p.Length && i < colors.Length; i++)
				p[i] = colors[i];
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])Pixels().Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			Color32[] p = Pixels();
			Array.Copy(colors, p, Math.Min(colors.Length, p.Length));
		}

		/// <summary>Nothing is rendered here: the screen is black, so the read pixels are black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			Color32[] p = Pixels();
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int tx = destX + x, ty = destY + y;
					if (tx >= 0 && ty >= 0 && tx < m_Width && ty < m_Height)
						p[ty * m_Width + tx] = new Color32(0, 0, 0, 255);
				}
			}
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = null;
			return true;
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
				m_Pixels = null;
				return true;
			}
			// Unity shows a red-question-mark 8x8 texture for data it cannot read.
			m_Width = 8;
			m_Height = 8;
			m_Pixels = null;
			return false;
		}

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			return LoadImage(data);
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

		/// <summary>A real PNG (8-bit RGBA) of the pixels.</summary>
		public byte[] EncodeToPNG()
		{
			Color32[] p = Pixels();
			using (MemoryStream raw = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				{
					byte[] row = new byte[m_Width * 4 + 1];
					for (int y = m_Height - 1; y >= 0; y--)
					{
						row[0] = 0;
						for (int x = 0; x < m_Width; x++)
						{
							Color32 c = p[y * m_Width + x];
							row[1 + x * 4] = c.r;
							row[2 + x * 4] = c.g;
							row[3 + x * 4] = c.b;
							row[4 + x * 4] = c.a;
						}
						z.Write(row, 0, row.Length);
					}
				}
				using (MemoryStream png = new MemoryStream())
				{
					png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
					byte[] ihdr = new byte[13];
					WriteInt(ihdr, 0, m_Width);
					WriteInt(ihdr, 4, m_Height);
					ihdr[8] = 8;
					ihdr[9] = 6;
					Chunk(png, "IHDR", ihdr);
					Chunk(png, "IDAT", raw.ToArray());
					Chunk(png, "IEND", new byte[0]);
					return png.ToArray();
				}
			}
		}

		/// <summary>Nothing is drawn here, so there is no image to encode: no bytes.</summary>
		public byte[] EncodeToJPG()
		{
			return new byte[0];
		}

		private static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteInt(len, 0, data.Length);
			s.Write(len, 0, 4);
			byte[] td = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
				td[i] = (byte)type[i];
			Array.Copy(data, 0, td, 4, data.Length);
			s.Write(td, 0, td.Length);
			byte[] crc = new byte[4];
			WriteInt(crc, 0, (int)Crc32(td));
			s.Write(crc, 0, 4);
		}

		private static uint Crc32(byte[] data)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				c ^= b;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
		}

		public static RenderTexture active { get; set; }
	}
}
