/*
 * Reads and writes single fields of nested data records from a dot-separated path of field
 * numbers, with one extension pair per record type. Each method takes the first number off the
 * path with SplitField and switches on it. A list field takes a second number as the element index
 * and hands the rest of the path to that element's own overload, while a nested record field hands
 * the rest on directly. Unknown numbers do nothing on write and give null on read.
 */
using System;

/// <summary>
/// Override helpers for the nested records the record overloads hand their remaining path to. The
/// numbers are the records' protobuf field numbers; a list field takes an element index next.
/// </summary>
public static partial class SVProtoSerializer2Overrides
{
	public static void OverrideValue(this ProtoItemAmount pd, string field, object val)
	{
		// Passing field both in and as out works, because SplitField receives its own copy of the
		// path; on return, field holds only the remaining path.
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			// Convert.ToString accepts any value, so a number written here is stored as its text.
			case 1: pd.item = Convert.ToString(val);
				break;
			// Convert.ToInt32 parses a numeric string such as '5' and rounds a double to the
			// nearest integer, with halves going to even: 2.5 gives 2.
			case 2: pd.amount = Convert.ToInt32(val);
				break;
		}
	}

	public static object GetValue(this ProtoItemAmount pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: return pd.item;
			case 2: return pd.amount;
			default: return null;
		}
	}

	public static void OverrideValue(this ProtoInvestment pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			// The path '1.0.2' picks costs, then element 0, then field 2 of that element. An index
			// outside the list throws.
			case 1: { int id = SplitField(field, out field); pd.costs[id].OverrideValue(field, val); break; }
			case 2: { int id = SplitField(field, out field); pd.rewards[id].OverrideValue(field, val); break; }
			case 3: pd.timeInSeconds = Convert.ToInt32(val);
				break;
			// The nested record gets the rest of the path. With nothing left, its SplitField
			// returns -1 and nothing changes.
			case 4: pd.unlockPreReq.OverrideValue(field, val);
				break;
		}
	}

	public static object GetValue(this ProtoInvestment pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: { int id = SplitField(field, out field); return pd.costs[id].GetValue(field); }
			case 2: { int id = SplitField(field, out field); return pd.rewards[id].GetValue(field); }
			case 3: return pd.timeInSeconds;
			case 4: return pd.unlockPreReq.GetValue(field);
			default: return null;
		}
	}

	public static void OverrideValue(this ProtoPreReqInfo pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			// Like the other enum fields, only a boxed int or PreReqKind is accepted.
			case 1: pd.kind = (PreReqKind)(int)val;
				break;
			case 2: pd.id = Convert.ToString(val);
				break;
			case 3: pd.count = Convert.ToInt32(val);
				break;
		}
	}

	public static object GetValue(this ProtoPreReqInfo pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			// Returns the value boxed as PreReqKind, which OverrideValue's (int) unboxing also
			// accepts, so a value read here can be written back.
			case 1: return pd.kind;
			case 2: return pd.id;
			case 3: return pd.count;
			default: return null;
		}
	}

	public static void OverrideValue(this ProtoMultiPreReqInfo pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: { int id = SplitField(field, out field); pd.infos[id].OverrideValue(field, val); break; }
		}
	}

	public static object GetValue(this ProtoMultiPreReqInfo pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: { int id = SplitField(field, out field); return pd.infos[id].GetValue(field); }
			default: return null;
		}
	}

	public static void OverrideValue(this ProtoPlusCapPreReq pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: pd.plusCapAmount = Convert.ToInt32(val);
				break;
			case 2: pd.plusCapPreReq.OverrideValue(field, val);
				break;
		}
	}

	public static object GetValue(this ProtoPlusCapPreReq pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: return pd.plusCapAmount;
			case 2: return pd.plusCapPreReq.GetValue(field);
			default: return null;
		}
	}

	public static void OverrideValue(this ProtoAreaOfEffect pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: pd.aoeType = (AreaOfEffectType)(int)val;
				break;
			case 2: pd.aoeActivationType = (AreaOfEffectActivationType)(int)val;
				break;
			case 3: pd.rangeX = Convert.ToInt32(val);
				break;
			case 4: pd.rangeZ = Convert.ToInt32(val);
				break;
			// Convert.ToSingle accepts ints, doubles and numeric strings.
			case 5: pd.effectiveness = Convert.ToSingle(val);
				break;
			case 6: pd.effectivenessMax = Convert.ToSingle(val);
				break;
		}
	}

	public static object GetValue(this ProtoAreaOfEffect pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			case 1: return pd.aoeType;
			case 2: return pd.aoeActivationType;
			case 3: return pd.rangeX;
			case 4: return pd.rangeZ;
			case 5: return pd.effectiveness;
			case 6: return pd.effectivenessMax;
			default: return null;
		}
	}

	/// <summary>
	/// Field 1 is the formula's text; setting it compiles the new formula.
	/// </summary>
	public static void OverrideValue(this ProtoExpression pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			// A text the parser rejects makes this call throw FormatException.
			case 1: pd.expression = Convert.ToString(val);
				break;
		}
	}

	public static object GetValue(this ProtoExpression pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch (fieldID)
		{
			// Returns the formula's text, not its compiled tokens.
			case 1: return pd.expression;
			default: return null;
		}
	}
}
