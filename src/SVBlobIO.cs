using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// A named blob stored as one file in the data folder (Application.persistentDataPath). A
/// compressed blob keeps its UTF-8 text zlib-compressed (SVZip) on disk (the same bytes the cloud stores, as
/// base64); an uncompressed one keeps plain UTF-8 text, and then CompressedContents holds those
/// bytes. Writing stores CompressedContents when set, else the (compressed) Contents. A failed
/// write is announced through DidBlobWriteIOError.
/// </summary>
public class SVBlobIO : ISVLocalBlobStorageImmediate
{
	public static event Action DidBlobWriteIOError;

	private readonly string _name;
	private readonly bool _compressed;

	public string Contents { get; set; }
	public byte[] CompressedContents { get; set; }

	public SVBlobIO(string name, bool compressed)
	{
		_name = name;
		_compressed = compressed;
	}

	/// <summary>The user blob form used by cloud sync: stored compressed.</summary>
	public SVBlobIO(string name) : this(name, true)
	{
	}

	public string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath ?? string.Empty, _name); }
	}

	public bool IsNew()
	{
		return !File.Exists(FilePath);
	}

	public bool IsValid()
	{
		if (IsNew())
		{
			return false;
		}
		try
		{
			byte[] bytes = File.ReadAllBytes(FilePath);
			if (bytes.Length == 0)
			{
				return false;
			}
			return !_compressed || Decompress(bytes) != null;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public void ReadContentsFromLocalStorageImmediate()
	{
		ReadContentsFromLocalStorageImmediate(true);
	}

	/// <summary>
	/// Reads the stored bytes into CompressedContents and, with decompress, their text into
	/// Contents. A missing file leaves both null.
	/// </summary>
	public void ReadContentsFromLocalStorageImmediate(bool decompress)
	{
		Contents = null;
		CompressedContents = null;
		if (IsNew())
		{
			return;
		}
		CompressedContents = File.ReadAllBytes(FilePath);
		if (decompress)
		{
			Contents = _compressed ? Decompress(CompressedContents) : Encoding.UTF8.GetString(CompressedContents);
		}
	}

	public void WriteContentsToLocalStorageImmediate()
	{
		byte[] bytes = CompressedContents;
		if (bytes == null)
		{
			if (Contents == null)
			{
				return;
			}
			bytes = _compressed ? Compress(Contents) : Encoding.UTF8.GetBytes(Contents);
			CompressedContents = bytes;
		}

		try
		{
			string path = FilePath;
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			// Written beside the blob and then moved over it, so a failed write keeps the old blob.
			string temp = path + ".tmp";
			File.WriteAllBytes(temp, bytes);
			File.Move(temp, path, true);
		}
		catch (Exception e)
		{
			Debug.LogError("SVBlobIO: could not write " + _name + ": " + e.Message);
			Action handler = DidBlobWriteIOError;
			if (handler != null)
			{
				handler();
			}
		}
	}

	/// <summary>The read spread over frames: it yields once, then reads.</summary>
	public IEnumerator ReadContentsFromLocalStorageCoroutine(bool decompress)
	{
		yield return null;
		ReadContentsFromLocalStorageImmediate(decompress);
	}

	/// <summary>
	/// The write spread over frames. With doCopy the bytes are taken when the write starts, so
	/// later changes to this blob do not reach the file.
	/// </summary>
	public IEnumerator WriteContentsToLocalStorageCoroutine(bool doCopy)
	{
		SVBlobIO source = this;
		if (doCopy)
		{
			source = new SVBlobIO(_name, _compressed);
			source.Contents = Contents;
			source.CompressedContents = CompressedContents == null ? null : (byte[])CompressedContents.Clone();
		}
		yield return null;
		source.WriteContentsToLocalStorageImmediate();
		if (doCopy)
		{
			CompressedContents = source.CompressedContents;
		}
	}

	public byte[] Compress(string text)
	{
		return SVZip.ConvertBytesZlib(Encoding.UTF8.GetBytes(text), Ionic.Zlib.CompressionMode.Compress);
	}

	/// <summary>The text of zlib bytes; null when they are not zlib data.</summary>
	public string Decompress(byte[] compressed)
	{
		if (compressed == null)
		{
			return null;
		}
		try
		{
			return Encoding.UTF8.GetString(SVZip.ConvertBytesZlib(compressed, Ionic.Zlib.CompressionMode.Decompress));
		}
		catch (Exception)
		{
			return null;
		}
	}

	public void Delete()
	{
		if (File.Exists(FilePath))
		{
			File.Delete(FilePath);
		}
		Contents = null;
		CompressedContents = null;
	}
}
