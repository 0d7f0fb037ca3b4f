/// <summary>
/// One offer found by an auction search (IAuctionSearch.ProcessResult, GetResults).
/// </summary>
public class AuctionOffer
{
}
