using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin;
using ServiceStandIns;

/// <summary>
/// Client of the cloud blob storage. Blobs are kept per player and blob type; each write gives the
/// blob a new CAS token, and a write is accepted only with the token last read, which this manager
/// remembers per player and type (GetCAS). Calls are made under the signed-in session and answered
/// by the storage service in-process; the handlers run on a later frame, as after a network round
/// trip.
///
/// A served request reaches the success handler with the player ids it covered and the response
/// {blobType: {playerId: {"status_code": "200"|"404", "data": {"blob", "cas", "error"}}}}, which
/// SVCloudSyncV3Utils decodes. A refused request (no session, another player's blob, a CAS
/// mismatch, a blob that already exists) reaches the error handler with "403" and the reason; a
/// request that cannot reach the service with "0".
/// </summary>
public class MobileStorageManager : MonoBehaviour, IMobileStorageManager
{
	private const string kDeleteOnGetHeader = "delete-on-get";
	private const string kStatusUnreachable = "0";

	private static MobileStorageManager s_instance;

	private readonly Dictionary<string, string> _casTokens = new Dictionary<string, string>();

	public static MobileStorageManager Instance
	{
		get { return s_instance; }
	}

	private void Awake()
	{
		s_instance = this;
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	public string GetCAS(string playerId, string blobType)
	{
		string cas;
		return _casTokens.TryGetValue(CasKey(playerId, blobType), out cas) ? cas : string.Empty;
	}

	public void GetRemoteCAS(string blobType, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		GetMultipleRemoteCAS(blobType, new List<string> { playerId }, successHandler, errorHandler);
	}

	public void GetMultipleRemoteCAS(string blobType, List<string> playerIds, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		List<string> ids = new List<string>(playerIds);
		Finish(blobType, ids, CloudStorageService.GetCas(SessionToken, blobType, ids, false), true, successHandler, errorHandler);
	}

	public void GetMultipleRemoteAppendCAS(string blobType, List<string> playerIds, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		List<string> ids = new List<string>(playerIds);
		Finish(blobType, ids, CloudStorageService.GetCas(SessionToken, blobType, ids, true), false, successHandler, errorHandler);
	}

	/// <summary>
	/// customHeaders may be null; "delete-on-get": "true" clears the player's own pending append
	/// entries once they have been returned with the blob.
	/// </summary>
	public void GetBlob(string blobType, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler, Dictionary<string, string> customHeaders = null)
	{
		string deleteOnGet;
		bool delete = customHeaders != null && customHeaders.TryGetValue(kDeleteOnGetHeader, out deleteOnGet) && deleteOnGet == "true";
		List<string> ids = new List<string> { playerId };
		Finish(blobType, ids, CloudStorageService.GetBlobs(SessionToken, blobType, ids, false, delete), true, successHandler, errorHandler);
	}

	public void GetMultipleIdBlobs(string blobType, List<string> playerIds, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		List<string> ids = new List<string>(playerIds);
		Finish(blobType, ids, CloudStorageService.GetBlobs(SessionToken, blobType, ids, false, false), true, successHandler, errorHandler);
	}

	public void GetMultipleIdAppendBlobs(string blobType, List<string> playerIds, bool deleteOnGet, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		List<string> ids = new List<string>(playerIds);
		Finish(blobType, ids, CloudStorageService.GetBlobs(SessionToken, blobType, ids, true, deleteOnGet), false, successHandler, errorHandler);
	}

	/// <summary>
	/// Sent with the CAS token last read for this blob. extraHeaders (may be null) go with the
	/// request; the service keeps them as the record of the upload.
	/// </summary>
	public void SaveBlob(string blobType, string blob, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler, Dictionary<string, string> extraHeaders = null)
	{
		CloudStorageService.Reply reply = CloudStorageService.SaveBlob(SessionToken, blobType, playerId, blob, GetCAS(playerId, blobType), extraHeaders);
		Finish(blobType, new List<string> { playerId }, reply, true, successHandler, errorHandler);
	}

	public void CreateBlob(string blobType, string blob, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		CloudStorageService.Reply reply = CloudStorageService.CreateBlob(SessionToken, blobType, playerId, blob);
		Finish(blobType, new List<string> { playerId }, reply, true, successHandler, errorHandler);
	}

	public void SaveAppendBlob(string blobType, string data, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		CloudStorageService.Reply reply = CloudStorageService.SaveAppendBlob(SessionToken, blobType, playerId, data);
		Finish(blobType, new List<string> { playerId }, reply, false, successHandler, errorHandler);
	}

	public void DeleteAppendBlob(string blobType, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		CloudStorageService.Reply reply = CloudStorageService.DeleteAppendBlob(SessionToken, blobType, playerId);
		Finish(blobType, new List<string> { playerId }, reply, false, successHandler, errorHandler);
	}

	private static string SessionToken
	{
		get
		{
			WellezoUsersession session = DapiClientV2.Singleton.CurrentSessionObject;
			return session == null ? null : session.SessionToken;
		}
	}

	private static string CasKey(string playerId, string blobType)
	{
		return playerId + "/" + blobType;
	}

	// Remembers the CAS tokens a served reply carries (and forgets those of blobs it reports
	// missing), then hands the reply to the handlers on the next frame.
	private void Finish(string blobType, List<string> playerIds, CloudStorageService.Reply reply, bool tracksCas, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		if (reply.Status == 200 && tracksCas)
		{
			foreach (KeyValuePair<string, object> result in reply.Results)
			{
				Dictionary<string, object> entry = result.Value as Dictionary<string, object>;
				Dictionary<string, object> data = entry["data"] as Dictionary<string, object>;
				if ((string)entry["status_code"] == CloudStorageService.StatusNotFound)
				{
					_casTokens.Remove(CasKey(result.Key, blobType));
				}
				else if (data != null && data.ContainsKey("cas"))
				{
					_casTokens[CasKey(result.Key, blobType)] = data["cas"] as string;
				}
			}
		}
		StartCoroutine(Deliver(blobType, playerIds, reply, successHandler, errorHandler));
	}

	private IEnumerator Deliver(string blobType, List<string> playerIds, CloudStorageService.Reply reply, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler)
	{
		yield return null;
		if (reply.Status == 200)
		{
			if (successHandler != null)
			{
				Dictionary<string, object> response = new Dictionary<string, object>();
				response[blobType] = reply.Results;
				successHandler(playerIds, response);
			}
		}
		else if (errorHandler != null)
		{
			string code = reply.Status == 0 ? kStatusUnreachable : reply.Status.ToString();
			errorHandler(code, reply.Error);
		}
	}
}
