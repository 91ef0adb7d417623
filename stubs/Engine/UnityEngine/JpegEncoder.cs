// Stand-in for the Unity engine's JPEG encoder (Texture2D.EncodeToJPG): a plain baseline JPEG writer
// (4:4:4, the usual quantisation tables scaled by quality, fixed-length Huffman codes).
using System;
using System.IO;

namespace UnityEngine
{
	internal static class JpegEncoder
	{
		private static readonly int[] s_LumQ =
		{
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56,
			14, 17, 22, 29, 51, 87, 80, 62, 18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
			49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
		};

		private static readonly int[] s_ChromQ =
		{
			17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99,
			47, 66, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
		};

		private static readonly int[] s_ZigZag = BuildZigZag();

		private static int[] BuildZigZag()
		{
			int[] zz = new int[64];
			int i = 0;
			for (int d = 0; d < 15; d++)
			{
				for (int k = 0; k <= d; k++)
				{
					int r = d % 2 == 0 ? d - k : k;
					int c = d - r;
					if (r < 8 && c < 8)
						zz[i++] = r * 8 + c;
				}
			}
			return zz;
		}

		private sealed class BitWriter
		{
			private readonly Stream m_Out;
			private int m_Acc;
			private int m_Count;

			public BitWriter(Stream output)
			{
				m_Out = output;
			}

			public void Write(int code, int length)
			{
				for (int i = length - 1; i >= 0; i--)
				{
					m_Acc = (m_Acc << 1) | ((code >> i) & 1);
					if (++m_Count == 8)
						Flush();
				}
			}

			private void Flush()
			{
				m_Out.WriteByte((byte)m_Acc);
				if (m_Acc == 0xFF)
					m_Out.WriteByte(0);
				m_Acc = 0;
				m_Count = 0;
			}

			public void Pad()
			{
				while (m_Count != 0)
					Write(1, 1);
			}
		}

		// Huffman tables: every DC category (0..11) gets a 4-bit code; every AC symbol (EOB, ZRL and run/size
		// pairs with size 1..10) an 8-bit code, in symbol order (a valid canonical table).
		private static readonly int[] s_AcCode = new int[256];
		private static readonly byte[] s_DcSymbols = BuildDcSymbols();
		private static readonly byte[] s_AcSymbols = BuildAcSymbols();

		private static byte[] BuildDcSymbols()
		{
			byte[] s = new byte[12];
			for (int i = 0; i < 12; i++)
				s[i] = (byte)i;
			return s;
		}

		private static byte[] BuildAcSymbols()
		{
			byte[] s = new byte[162];
			int n = 0;
			s[n++] = 0x00;
			s[n++] = 0xF0;
			for (int run = 0; run < 16; run++)
			{
				for (int size = 1; size <= 10; size++)
					s[n++] = (byte)((run << 4) | size);
			}
			for (int i = 0; i < s.Length; i++)
				s_AcCode[s[i]] = i;
			return s;
		}

		private static int Category(int v)
		{
			v = Math.Abs(v);
			int n = 0;
			while (v > 0)
			{
				n++;
				v >>= 1;
			}
			return n;
		}

		private static int Bits(int v, int size)
		{
			return v >= 0 ? v : v + (1 << size) - 1;
		}

		public static byte[] Encode(Color32[] pixels, int width, int height, int quality)
		{
			quality = Mathf.Clamp(quality, 1, 100);
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			int[] lq = new int[64], cq = new int[64];
			for (int i = 0; i < 64; i++)
			{
				lq[i] = Mathf.Clamp((s_LumQ[i] * scale + 50) / 100, 1, 255);
				cq[i] = Mathf.Clamp((s_ChromQ[i] * scale + 50) / 100, 1, 255);
			}
			using (MemoryStream ms = new MemoryStream())
			{
				ms.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
				WriteSegment(ms, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
				byte[] dqt = new byte[130];
				dqt[0] = 0;
				dqt[65] = 1;
				for (int k = 0; k < 64; k++)
				{
					dqt[1 + k] = (byte)lq[s_ZigZag[k]];
					dqt[66 + k] = (byte)cq[s_ZigZag[k]];
				}
				WriteSegment(ms, 0xDB, dqt);
				WriteSegment(ms, 0xC0, new byte[]
				{
					8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
					1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
				});
				WriteSegment(ms, 0xC4, HuffmanSegment(0x00, 4, s_DcSymbols));
				WriteSegment(ms, 0xC4, HuffmanSegment(0x10, 8, s_AcSymbols));
				WriteSegment(ms, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });
				BitWriter bw = new BitWriter(ms);
				int[] prevDc = new int[3];
				float[] block = new float[64];
				for (int by = 0; by < height; by += 8)
				{
					for (int bx = 0; bx < width; bx += 8)
					{
						for (int comp = 0; comp < 3; comp++)
						{
							for (int y = 0; y < 8; y++)
							{
								for (int x = 0; x < 8; x++)
								{
									// JPEG rows run top to bottom; Unity's texture rows bottom to top.
									int px = Math.Min(bx + x, width - 1);
									int py = height - 1 - Math.Min(by + y, height - 1);
									Color32 c = pixels[py * width + px];
									float v;
									if (comp == 0)
										v = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
									else if (comp == 1)
										v = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b + 128f;
									else
										v = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b + 128f;
									block[y * 8 + x] = v - 128f;
								}
							}
							EncodeBlock(bw, block, comp == 0 ? lq : cq, ref prevDc[comp]);
						}
					}
				}
				bw.Pad();
				ms.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
				return ms.ToArray();
			}
		}

		private static byte[] HuffmanSegment(int classAndId, int codeLength, byte[] symbols)
		{
			byte[] seg = new byte[17 + symbols.Length];
			seg[0] = (byte)classAndId;
			seg[codeLength] = (byte)symbols.Length;
			Array.Copy(symbols, 0, seg, 17, symbols.Length);
			return seg;
		}

		private static void WriteSegment(Stream s, int marker, byte[] data)
		{
			int len = data.Length + 2;
			s.WriteByte(0xFF);
			s.WriteByte((byte)marker);
			s.WriteByte((byte)(len >> 8));
			s.WriteByte((byte)len);
			s.Write(data, 0, data.Length);
		}

		private static void EncodeBlock(BitWriter bw, float[] block, int[] q, ref int prevDc)
		{
			float[] tmp = new float[64];
			float[] res = new float[64];
			// Separable forward DCT.
			for (int u = 0; u < 8; u++)
			{
				float cu = u == 0 ? 0.70710678f : 1f;
				for (int y = 0; y < 8; y++)
				{
					float sum = 0f;
					for (int x = 0; x < 8; x++)
						sum += block[y * 8 + x] * (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
					tmp[y * 8 + u] = sum * cu / 2f;
				}
			}
			for (int v = 0; v < 8; v++)
			{
				float cv = v == 0 ? 0.70710678f : 1f;
				for (int u = 0; u < 8; u++)
				{
					float sum = 0f;
					for (int y = 0; y < 8; y++)
						sum += tmp[y * 8 + u] * (float)Math.Cos((2 * y + 1) * v * Math.PI / 16);
					res[v * 8 + u] = sum * cv / 2f;
				}
			}
			int[] zz = new int[64];
			for (int k = 0; k < 64; k++)
			{
				int idx = s_ZigZag[k];
				zz[k] = (int)Math.Round(res[idx] / q[idx]);
			}
			int diff = zz[0] - prevDc;
			prevDc = zz[0];
			int dcSize = Category(diff);
			bw.Write(dcSize, 4);
			if (dcSize > 0)
				bw.Write(Bits(diff, dcSize), dcSize);
			int run = 0;
			for (int k = 1; k < 64; k++)
			{
				int v = Mathf.Clamp(zz[k], -1023, 1023);
				if (v == 0)
				{
					run++;
					continue;
				}
				while (run > 15)
				{
					bw.Write(s_AcCode[0xF0], 8);
					run -= 16;
				}
				int size = Category(v);
				bw.Write(s_AcCode[(run << 4) | size], 8);
				bw.Write(Bits(v, size), size);
				run = 0;
			}
			if (run > 0)
				bw.Write(s_AcCode[0x00], 8);
		}
	}
}
