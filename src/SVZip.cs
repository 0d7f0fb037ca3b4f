using System.IO;
using Ionic.Zlib;

/// <summary>
/// Zlib (RFC 1950) compression of byte arrays.
/// </summary>
public static class SVZip
{
	/// <summary>
	/// The bytes compressed (Compress) or decompressed (Decompress); null for null input. Data that
	/// is not zlib data throws ZlibException on decompression.
	/// </summary>
	public static byte[] ConvertBytesZlib(byte[] data, CompressionMode mode)
	{
		if (data == null)
		{
			return null;
		}
		if (mode == CompressionMode.Compress)
		{
			return ZlibStream.CompressBuffer(data);
		}
		return ZlibStream.UncompressBuffer(data);
	}
}
