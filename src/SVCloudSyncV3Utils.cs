using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// Reads the replies of the cloud blob storage (see MobileStorageManager):
/// {blobType: {playerId: {"status_code", "data": {"blob", "cas", "error"}}}}. Each decoder gives the
/// entry's status code through statusCode (null when the reply has no entry for the player) and
/// returns the requested field, null when absent; the error-data decoders return an empty string
/// instead. Also names the preference that keeps a player's last uploaded CAS token.
/// </summary>
public static class SVCloudSyncV3Utils
{
	public static string DecodeGetBlobResponse(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "blob", out statusCode);
	}

	public static string DecodeGetCASResponse(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "cas", out statusCode);
	}

	/// <summary>
	/// Returns the new CAS token.
	/// </summary>
	public static string DecodeSaveBlobResponse(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "cas", out statusCode);
	}

	/// <summary>
	/// Returns the new blob's CAS token.
	/// </summary>
	public static string DecodeCreateBlobResponse(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "cas", out statusCode);
	}

	public static string DecodeGetCASErrorDataString(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "error", out statusCode) ?? string.Empty;
	}

	public static string DecodeGetBlobErrorDataString(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "error", out statusCode) ?? string.Empty;
	}

	public static string DecodeSaveBlobErrorDataString(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "error", out statusCode) ?? string.Empty;
	}

	public static string DecodeSaveAppendBlobErrorDataString(IDictionary response, string blobType, string playerId, out string statusCode)
	{
		return DecodeField(response, blobType, playerId, "error", out statusCode) ?? string.Empty;
	}

	/// <summary>
	/// The PlayerPrefs key of the CAS token last uploaded for this player's blob type.
	/// </summary>
	public static string GetLocalCasKey(string playerId, string blobType)
	{
		return string.Format("CloudSyncV3Cas_{0}_{1}", playerId, blobType);
	}

	private static string DecodeField(IDictionary response, string blobType, string playerId, string field, out string statusCode)
	{
		statusCode = null;
		if (response == null || blobType == null || playerId == null || !response.Contains(blobType))
		{
			return null;
		}
		IDictionary byPlayer = response[blobType] as IDictionary;
		if (byPlayer == null || !byPlayer.Contains(playerId))
		{
			return null;
		}
		IDictionary entry = byPlayer[playerId] as IDictionary;
		if (entry == null)
		{
			return null;
		}
		if (entry.Contains("status_code") && entry["status_code"] != null)
		{
			statusCode = Convert.ToString(entry["status_code"], CultureInfo.InvariantCulture);
		}
		IDictionary data = entry.Contains("data") ? entry["data"] as IDictionary : null;
		if (data == null || !data.Contains(field))
		{
			return null;
		}
		return data[field] as string;
	}
}
