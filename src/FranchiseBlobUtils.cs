using System;
using System.Collections.Generic;
using System.Text;

using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin;

/// <summary>
/// Blob names, JSON conversion and parsing for franchise blobs and their append (request) blobs.
/// </summary>
public static class FranchiseBlobUtils
{
	public static readonly string BlobName = "franchises";
	public static readonly string RequestBlobName = "franchises_append";
	/// <summary>
	/// One shared instance is returned to every caller, so changing it changes all later requests.
	/// </summary>
	private readonly static Dictionary<string, string> customRequestHeadersForCurrentPlayer = new Dictionary<string, string>(){{"delete-on-get", "true"}};

	public static string DecodeGetBlobResponse(System.Collections.IDictionary getBlobDataResponse, string playerId, out string statusCode)
	{
		return SVCloudSyncV3Utils.DecodeGetBlobResponse(getBlobDataResponse, BlobName, playerId, out statusCode);
	}

	// Decode the request blob, same as DecodeGetBlobResponse though
	public static string DecodeGetRequestBlobResponse(System.Collections.IDictionary getRequestBlobDataResponse, string playerId, out string statusCode)
	{
		return SVCloudSyncV3Utils.DecodeGetBlobResponse(getRequestBlobDataResponse, RequestBlobName, playerId, out statusCode);
	}

	public static string DecodeSaveBlobResponse(System.Collections.IDictionary saveBlobDataResponse, string playerId, out string statusCode)
	{
		return SVCloudSyncV3Utils.DecodeSaveBlobResponse(saveBlobDataResponse, BlobName, playerId, out statusCode);
	}

	public static string DecodeSaveAppendBlobResponse(System.Collections.IDictionary saveBlobDataResponse, string playerId, out string statusCode)
	{
		return SVCloudSyncV3Utils.DecodeSaveBlobResponse(saveBlobDataResponse, RequestBlobName, playerId, out statusCode);
	}

	public static bool TryParseFranchiseBlob(string blob, string playerId, out List<FranchiseDataModel> models, out List<FranchiseRequestDataModel> requests)
	{
		models = null;
		requests = null;

		// A blob that is not a JSON object returns false, with both outputs null.
		Dictionary<string, object> dictionary = Json.Deserialize(blob) as Dictionary<string, object>;
		if (dictionary == null) {
			return false;
		}

		List<Dictionary <string, object>> franchisesList = dictionary.GetList("franchises");
		// Holds the raw comma-terminated request text produced by GetRequestStrFromData.
		string appendBlobString = dictionary.GetOrDefaultString("appendBlob", string.Empty);

		// There should probably always be one franchise, but just to be really super safe, wrap up if there is no "franchises" key.
		if (franchisesList == null) {
			models = new List<FranchiseDataModel>();
		} else {
			models = new List<FranchiseDataModel>(franchisesList.Count);
			foreach (var franchiseDict in franchisesList) {
				FranchiseDataModel model = FranchiseDataModel.FromDictionary(franchiseDict);

				// Entries that FromDictionary rejects are dropped.
				if (model != null) {
					model.PlayerId = playerId;
					models.Add(model);
				}
			}
		}

		// With no appendBlob, requests stays null and the result is true. If the append text fails
		// to parse, this returns false even though models is filled.
		return (string.IsNullOrEmpty(appendBlobString) || TryParseRequestsBlob(appendBlobString, playerId, out requests));
	}

	public static bool TryParseRequestsBlob(string blob, string playerId, out List<FranchiseRequestDataModel> models)
	{
		models = null;

		// The blob must be non-empty, since Substring(0, -1) throws. For example, {"a":1},{"b":2},
		// becomes [{"a":1},{"b":2}].
		var stringBuilder = new StringBuilder();
		stringBuilder.Append("[");
		// Need to take out the trailing comma
		stringBuilder.Append(blob.Substring(0, blob.Length - 1));
		stringBuilder.Append("]");

		List<object> requestsList = Json.Deserialize(stringBuilder.ToString()) as List<object>;
		if (requestsList == null) {
			return false;
		}

		models = new List<FranchiseRequestDataModel>(requestsList.Count);
		foreach (var requestObj in requestsList) {
			var requestDict = requestObj as Dictionary<string, object>;
			// Non-object elements are skipped.
			if (requestDict == null) continue;

			FranchiseRequestDataModel model = FranchiseRequestDataModel.FromDictionary(requestDict);
			if (model != null) {
				model.TargetPlayerId = playerId;
				models.Add(model);
			}
		}

		return true;
	}

	// Convert the current franchise data into a blob that can be encoded in JSON.
	public static Dictionary<string, object> GetBlobDictionaryFromFranchiseData(SODictionary<FranchiseDataModel> franchiseData)
	{
		var dict = new Dictionary<string, object>();

		// Empty data yields an empty object with no "franchises" key. TryParseFranchiseBlob reads
		// that as zero franchises.
		if (franchiseData.Count > 0) {
			dict = new Dictionary<string, object>();

			var franchsiseDictList = new List<object>();

			foreach (var pair in franchiseData) {
				var model = pair.Value as FranchiseDataModel;
				franchsiseDictList.Add(model.ToDictionary());
			}

			dict["franchises"] = franchsiseDictList;
		}

		return dict;
	}

	// Convert the current franchise data into a blob that can be encoded in JSON. Only write out the stuff that is viewable in listing
	public static Dictionary<string, object> GetListingDictionaryFromFranchiseData(SODictionary<FranchiseDataModel> franchiseData)
	{
		var dict = new Dictionary<string, object>();

		var franchsiseDictList = new List<object>();

		// Unlike GetBlobDictionaryFromFranchiseData, this always writes "franchises", even as an
		// empty list.
		foreach(var pair in franchiseData) {
			var model = pair.Value as FranchiseDataModel;
			franchsiseDictList.Add(model.ToListingData());
		}

		dict["franchises"] = franchsiseDictList;

		return dict;
	}

	// Write out the json that we would put in a blob.
	public static string GetFranchiseBlobStrFromData(Dictionary<string, object> data)
	{
		return Json.Serialize(data);
	}

	// Convert request dictionary into a request str which can be put in a blob.
	public static string GetRequestStrFromData(Dictionary<string, object> data)
	{
		StringBuilder sb = new StringBuilder();

		sb.Append(Json.Serialize(data));
		sb.Append(",");

		return sb.ToString();
	}

	/// <summary>
	/// Gets the custom request headers for get blob. We are using this method so that
	/// in case more blobs need the same things in the header in the future, we wont
	/// have to modify any of the code. We just add one line and we are good.
	/// </summary>
	/// <returns>The custom request headers for get blob.</returns>
	/// <param name="blobName">Blob name.</param>
	/// <param name="playerId">Player Id.</param>
	public static Dictionary<string, string> GetCustomRequestHeadersForGetBlob(string blobName, string playerId){
		// Only the current player's main blob gets these headers. Every other combination gets
		// null.
		if(blobName == BlobName && playerId == SVGameManager.PlayerIDString){
			return customRequestHeadersForCurrentPlayer;
		}
		return null;
	}
}
