/*
 * Describes an auction query: request parameters, per-offer result handling, chaining to another
 * search through Next, completion and collected results.
 */
using System;
using System.Collections.Generic;

public interface IAuctionSearch : IDisposable
{
	string QueryId
	{
		get;
	}

	Dictionary<string, object> GetParams();

	void ProcessResult(AuctionOffer offer);

	IAuctionSearch Next();

	void OnSuccess();

	void OnFailure();

	bool IsComplete();

	List<AuctionOffer> GetResults();
}
