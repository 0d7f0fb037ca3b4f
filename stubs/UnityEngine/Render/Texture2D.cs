// Stand-in for UnityEngine.Texture2D (engine stand-in): a texture whose pixels are kept in an array (rows from
// the bottom); Apply uploads nothing. An image loaded from bytes takes the image's size; its art is a blank
// placeholder. EncodeToPNG writes the pixels as a real PNG image.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		[SerializeField] private int m_Width;
		[SerializeField] private int m_Height;
		[SerializeField] private TextureFormat m_Format;
		[SerializeField] private bool m_MipChain;
		private Color[] m_Pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Format = format;
			m_MipChain = mipmap;
			m_Pixels = new Color[m_Width * m_Height];
		}

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public override int width
		{
			get { return m_Width; }
		}

		public override int height
		{
			get { return m_Height; }
		}

		public TextureFormat format { get { return m_Format; } }

		/// <summary>1 without a mip chain, else one level per halving down to 1x1.</summary>
		public int mipmapCount
		{
			get
			{
				if (!m_MipChain)
					return 1;
				int levels = 1;
				int size = Math.Max(m_Width, m_Height);
				while (size > 1)
				{
					size >>= 1;
					levels++;
				}
				return levels;
			}
		}

		private Color[] Pixels
		{
			get
			{
				if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height)
					m_Pixels = new Color[m_Width * m_Height];
				return m_Pixels;
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			Pixels[y * m_Width + x] = color;
		}

		private Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
				return Color.clear;
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return Pixels[y * m_Width + x];
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] result = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
			{
				for (int col = 0; col < blockWidth; col++)
					result[row * blockWidth + col] = GetPixel(x + col, y + row);
			}
			return result;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int row = 0; row < blockHeight; row++)
			{
				for (int col = 0; col < blockWidth; col++)
					SetPixel(x + col, y + row, colors[row * blockWidth + col]);
			}
		}

		/// <summary>Sends the pixels to the graphics card: there is none, so the pixels just stay as they are.</summary>
		public void Apply()
		{
		}

		/// <summary>Copies the given screen (or active render texture) area here. Nothing is ever drawn, so the
		/// area reads back as the empty black screen.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = (int)source.width;
			int h = (int)source.height;
			for (int row = 0; row < h; row++)
			{
				for (int col = 0; col < w; col++)
					SetPixel(destX + col, destY + row, Color.black);
			}
		}

		/// <summary>The pixels as an 8-bit RGBA PNG image (its rows from the top).</summary>
		public byte[] EncodeToPNG()
		{
			MemoryStream rows = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(rows, CompressionLevel.Optimal, true))
			{
				// Each row: filter type 0 (none), then the pixels.
				byte[] row = new byte[1 + 4 * m_Width];
				for (int y = m_Height - 1; y >= 0; y--)
				{
					for (int x = 0; x < m_Width; x++)
					{
						Color32 c = GetPixel(x, y);
						row[1 + 4 * x] = c.r;
						row[2 + 4 * x] = c.g;
						row[3 + 4 * x] = c.b;
						row[4 + 4 * x] = c.a;
					}
					zlib.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)m_Width);
			WriteBigEndian(header, 4, (uint)m_Height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", rows.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream png, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteBigEndian(chunk, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
				chunk[4 + i] = (byte)type[i];
			Array.Copy(data, 0, chunk, 8, data.Length);
			// CRC-32 of the type and data.
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteBigEndian(chunk, data.Length + 8, ~crc);
			png.Write(chunk, 0, chunk.Length);
		}

		private static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		/// <summary>Takes the size of a PNG or JPEG image; the pixels are a blank (white) placeholder.
		/// False, and the texture unchanged, when the bytes are neither.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ReadImageSize(data, out w, out h))
				return false;
			m_Width = w;
			m_Height = h;
			m_Format = TextureFormat.ARGB32;
			m_Pixels = new Color[w * h];
			for (int i = 0; i < m_Pixels.Length; i++)
				m_Pixels[i] = Color.white;
			return true;
		}

		private static bool ReadImageSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null)
				return false;
			// PNG: signature, then the IHDR chunk with big-endian width and height.
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return w > 0 && h > 0;
			}
			// JPEG: walk the segments to a start-of-frame marker, which holds height then width.
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF)
						return false;
					int marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (data[i + 5] << 8) | data[i + 6];
						w = (data[i + 7] << 8) | data[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}
	}
}
