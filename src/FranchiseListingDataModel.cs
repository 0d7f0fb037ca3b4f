/*
 * Converts one player's matchmaking listing to and from a string-keyed dictionary. ToJson writes
 * the id, summary and update time, plus listing data for the advertised franchises only. LoadJson
 * rebuilds the franchise map from the stored list and stamps each franchise with the listing's
 * player id.
 */
using Wellezo.ZGS;
using System.Collections.Generic;

[System.Serializable]
public class FranchiseListingDataModel : Wellezo.Dravalin.ILoadJson, Wellezo.Dravalin.IToJson
{
	public string Id;			// this is the player id being used as the key.
	public Dictionary<string,object> PlayerSummary;
	public SODictionary<FranchiseDataModel> Franchises;
	public long LastUpdateTime;

	public string PlayerId{get{return Id;}}

	public Dictionary<string, object> ToJson ()
	{
		List<Dictionary<string, object>> franchiseDictList = new List<Dictionary<string, object>>();
		// Values come back typed as object, so each one is cast. Entries that fail the cast or are
		// not advertised are left out of the output list.
		foreach ( object franchiseObject in Franchises.Values )
		{
			FranchiseDataModel franchiseDataModel = franchiseObject as FranchiseDataModel;
			if (franchiseDataModel != null && franchiseDataModel.IsAdvertised())
			{
				franchiseDictList.Add(franchiseDataModel.ToListingData());
			}
		}

		Dictionary<string, object> dict = new Dictionary<string, object>();

		dict.Add("_id", Id);
		dict.Add("playerSummary", PlayerSummary);
		dict.Add("franchises", franchiseDictList);
		dict.Add("lastUpdateTime", LastUpdateTime);

		return dict;
	}

	public bool LoadJson(object o)
	{
		Dictionary<string, object> dict = o as Dictionary<string, object>;
		if(dict == null)
		{
			return false;
		}

		LoadJson(dict);
		// Reports success only when a non-empty _id was read, but every field is already
		// overwritten by then, even when it returns false.
		return !string.IsNullOrEmpty(Id);
	}
	
	private void LoadJson(Dictionary<string, object> json)
	{
		Id 					= WellezoUtil.GetOrDefaultString(json, "_id", null);
		PlayerSummary 		= WellezoUtil.GetDictionary(json, "playerSummary");
		Franchises 			= new SODictionary<FranchiseDataModel>();
		LastUpdateTime 		= WellezoUtil.GetOrDefaultInt64(json, "lastUpdateTime");

		List<Dictionary<string, object>> franchiseDictList = WellezoUtil.GetList(json, "franchises");
		foreach ( Dictionary<string, object> f in franchiseDictList )
		{
			FranchiseDataModel franchiseDataModel = FranchiseDataModel.FromDictionary( f );
			// Franchises without an id are skipped because the id is the map key. Id is assigned
			// above before this loop, so each kept franchise gets the listing's player id.
			if (franchiseDataModel != null && franchiseDataModel.Id != null)
			{
				franchiseDataModel.PlayerId = Id;
				Franchises.Add(franchiseDataModel.Id, franchiseDataModel);
			}
		}
	}
}
