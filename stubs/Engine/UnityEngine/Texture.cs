// Stand-in for UnityEngine.Texture and Texture2D (Unity engine textures). Nothing is drawn, so a texture is its size;
// there are no pixels to read back or encode.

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

		/// <summary>Nothing is drawn here, so there is no image to encode: no bytes.</summary>
		public byte[] EncodeToJPG()
		{
			return new byte[0];
		}
	}
}
