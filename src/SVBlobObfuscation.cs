/*
 * Packs a two-byte zlib header into one byte and rebuilds it with a valid FCHECK, and inserts or
 * removes a marker block inside a byte array.
 */
using System;

using UnityEngine;

public static class SVBlobObfuscation {
	public static byte Fold(byte[] normal) {
		return (byte)((normal[0] >> 4) | ((normal[1] >> 1) & 0xf0));
	}
	public static byte[] Unfold(byte folded) {
		byte cmf = (byte)(((folded & 0xf) << 4) | 0x8); // CINFO: LZ77 window size exponent; CM:  deflate
		byte flg = (byte)((folded & 0x70) << 1);
		flg = FlgChecksum(cmf, flg);
		return new byte[]{cmf, flg};
	}
	public static byte FlgChecksum(byte cmf, byte flg) {
		// Makes cmf * 256 + flg divisible by 31: for cmf 0x78 and flg 0x80, 30848 % 31 is 3, so 28
		// is ORed in, giving 0x9C. The OR relies on flg's low five bits being zero.
		uint fcheck = (uint)(cmf * 256 + flg) % 31;
		if (fcheck != 0) {
			flg |= (byte)(31 - fcheck); // FCHECK
		}
		return flg;
	}
	
	public static byte[] Mangle(byte[] data, byte[] magic) {
		if (magic == null || magic.Length <= 0) {
			return data;
		}
		byte[] midBlock = magic;
		byte[] result = new byte[data.Length + midBlock.Length];
		// Inserts at two thirds of the output length, capped so the block fits: 10 data bytes with
		// a 2-byte magic give point 8. Unmangle recomputes this point from the longer length.
		int insertionPoint = Mathf.Min(result.Length * 2 / 3, result.Length - midBlock.Length);
		Buffer.BlockCopy(data, 0, result, 0, insertionPoint);
		Buffer.BlockCopy(midBlock, 0, result, insertionPoint, midBlock.Length);
		Buffer.BlockCopy(data, insertionPoint, result, insertionPoint + midBlock.Length, data.Length - insertionPoint);
		return result;
	}
	public static byte[] Unmangle(byte[] data, byte[] magic) {
		if (magic == null || magic.Length <= 0) {
			return data;
		}
		byte[] midBlock = magic;
		int extractionPoint = Mathf.Min(data.Length * 2 / 3, data.Length - midBlock.Length);
		// Input shorter than the magic, or bytes that don't match it, come back unchanged.
		if (extractionPoint < 0) {
			return data;
		}
		for (int i = 0; i < midBlock.Length; i++) {
			if (data[extractionPoint + i] != midBlock[i]) {
				return data;
			}
		}
		byte[] result = new byte[data.Length - midBlock.Length];
		Buffer.BlockCopy(data, 0, result, 0, extractionPoint);
		Buffer.BlockCopy(data, extractionPoint + midBlock.Length, result, extractionPoint, data.Length - extractionPoint - midBlock.Length);
		return result;
	}
}
