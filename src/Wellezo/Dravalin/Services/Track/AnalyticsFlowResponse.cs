/*
 * Holds an analytics flow string and a sandbox flag as a value object, with equality, hashing and
 * text output all built from those two properties.
 */
using System;
using System.Text;


namespace Wellezo.Dravalin.Services.Track
{
	public class AnalyticsFlowResponse
	{
		public AnalyticsFlowResponse() {}
		public string AnalyticsFlow { get; set; }
		public bool IsSandbox { get; set; }
		public override bool Equals(System.Object obj)
		{
			if (obj == null || !(obj is AnalyticsFlowResponse)) {
				return false;
			}
			AnalyticsFlowResponse other = (AnalyticsFlowResponse)obj;
			return 
				AnalyticsFlow == other.AnalyticsFlow && 
				IsSandbox == other.IsSandbox;
		}
	
		public override int GetHashCode()
		{
			var hash = 0;
			if (AnalyticsFlow != null)
			{
				// A null AnalyticsFlow adds nothing to the hash, matching Equals, where two nulls
				// compare equal.
				hash ^= RotateBits(AnalyticsFlow.GetHashCode(), 2);
			}
			hash ^= RotateBits(IsSandbox.GetHashCode(), 2);
			return hash;
		}
		
		private static int RotateBits(int val, int count)
		{
			// The mask drops the sign bits from the arithmetic right shift, so 0x80000001 rotated
			// by 2 gives 6.
			return (val << count) | ((val >> (32 - count)) & ((1 << count) - 1));
		}
		public override string ToString ()
		{
			var ret = new StringBuilder ();
			if (AnalyticsFlow != null) {
				ret.Append("AnalyticsFlow = ").Append(AnalyticsFlow);
			}
			// The comma appears only after AnalyticsFlow, so a null flow yields "IsSandbox =
			// False".
			ret.Append(ret.Length != 0 ? ", " : string.Empty ).Append ("IsSandbox = ").Append (IsSandbox);
			return ret.ToString ();
		}
	}
}
