using System.Globalization;
using ProtoBuf;

/// <summary>
/// A named game setting. The value is kept as text and read through the casts below, which parse it
/// with the invariant culture: (int)setting, (float)setting, (bool)setting, (string)setting, and a
/// plain assignment to a long.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(101, typeof(ProtoData))]
public class ProtoSetting : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
	public string stringValue { get; set; }

	public ProtoSetting()
	{
	}

	public static explicit operator string(ProtoSetting setting)
	{
		return setting.stringValue;
	}

	public static explicit operator int(ProtoSetting setting)
	{
		return int.Parse(setting.stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
	}

	public static implicit operator long(ProtoSetting setting)
	{
		return long.Parse(setting.stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
	}

	public static explicit operator float(ProtoSetting setting)
	{
		return float.Parse(setting.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// "true"/"false" in any letter case, or a number where anything but 0 is true.
	/// </summary>
	public static explicit operator bool(ProtoSetting setting)
	{
		bool result;
		if (bool.TryParse(setting.stringValue, out result))
		{
			return result;
		}
		return double.Parse(setting.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture) != 0.0;
	}
}
