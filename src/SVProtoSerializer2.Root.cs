using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// Root of the precompiled game data serializer: the TypeModel entry points, the database message
/// and the readers the other parts call.
///
/// Layout of the database file (protobuf-net inheritance layout, subtype field first):
///   ProtoDatabase  { repeated entry datas = 1; }
///   entry          { string key = 1; ProtoData value = 2; }
///   ProtoData      { one subtype field (tag of the record's type below ProtoData, from its
///                    ProtoDerivedFromData attribute, e.g. 101 ProtoSetting, 103 ProtoItem,
///                    104 ProtoBuilding, 117 ProtoLevel); string id = 1; }
/// Each subtype message holds its own subtype field first (e.g. ProtoBuilding 105 for
/// ProtoUpgradeableBuilding, which holds 106 for ProtoHouse), then its own [ProtoMember] fields.
/// Repeated fields are written one header per element; a dictionary is a repeated entry
/// { key = 1; value = 2; }, as is a KeyValuePair; floats are fixed32, doubles fixed64, ints, longs,
/// bools and enums varints, strings and messages length-delimited. A ProtoExpression is
/// { string expression = 1; }.
///
/// Types without a reader of their own in the other parts are read (and written) from their
/// [ProtoMember] and ProtoDerivedFromData attributes.
/// </summary>
public partial class SVProtoSerializer2
{
	private const int KEY_DATABASE = 0;
	private const int KEY_DATA = 1;

	/// <summary>
	/// ProtoLevel has no ProtoDerivedFromData attribute of its own; its subtype tag below ProtoData.
	/// </summary>
	private const int PROTO_LEVEL_TAG = 117;

	protected override int GetKeyImpl(Type key)
	{
		if (key == typeof(ProtoDatabase))
		{
			return KEY_DATABASE;
		}
		if (typeof(ProtoData).IsAssignableFrom(key))
		{
			return KEY_DATA;
		}
		return -1;
	}

	protected override object Deserialize(int key, object value, ProtoReader source)
	{
		switch (key)
		{
		case KEY_DATABASE:
			return ReadProtoDatabase(source);
		case KEY_DATA:
			return ReadProtoData(source);
		default:
			throw new ArgumentOutOfRangeException("key", key, "not a game data type");
		}
	}

	protected override void Serialize(int key, object value, ProtoWriter dest)
	{
		switch (key)
		{
		case KEY_DATABASE:
			WriteProtoDatabase((ProtoDatabase)value, dest);
			break;
		case KEY_DATA:
			WriteProtoDataBody((ProtoData)value, dest);
			break;
		default:
			throw new ArgumentOutOfRangeException("key", key, "not a game data type");
		}
	}

	#region Database and ProtoData

	private static ProtoDatabase ReadProtoDatabase(ProtoReader reader)
	{
		ProtoDatabase result = new ProtoDatabase();
		result.datas = new Dictionary<string, ProtoData>();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			if (fieldNumber != 1)
			{
				reader.SkipField();
				continue;
			}
			SubItemToken token = ProtoReader.StartSubItem(reader);
			string key = null;
			ProtoData value = null;
			int entryField;
			while ((entryField = reader.ReadFieldHeader()) > 0)
			{
				switch (entryField)
				{
				case 1:
					key = reader.ReadString();
					break;
				case 2:
					value = ReadSubItem(reader, ReadProtoData);
					break;
				default:
					reader.SkipField();
					break;
				}
			}
			ProtoReader.EndSubItem(token, reader);
			if (key != null)
			{
				result.datas[key] = value;
			}
		}
		return result;
	}

	/// <summary>
	/// Reads one record. The subtype field picks the record's type and replaces the result, so the
	/// id (field 1) has to come after it, as protobuf-net writes it.
	/// </summary>
	private static ProtoData ReadProtoData(ProtoReader reader)
	{
		ProtoData result = new ProtoData();
		Dictionary<int, Type> subtypes = SubtypesOf(typeof(ProtoData));
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			Type subtype;
			if (fieldNumber == 1)
			{
				result.id = reader.ReadString();
			}
			else if (subtypes.TryGetValue(fieldNumber, out subtype))
			{
				result = (ProtoData)ReadSubItem(reader, r => ReadObject(subtype, r));
			}
			else
			{
				reader.SkipField();
			}
		}
		return result;
	}

	private static void WriteProtoDatabase(ProtoDatabase database, ProtoWriter writer)
	{
		if (database.datas == null)
		{
			return;
		}
		foreach (KeyValuePair<string, ProtoData> entry in database.datas)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
			SubItemToken token = ProtoWriter.StartSubItem(entry, writer);
			ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
			ProtoWriter.WriteString(entry.Key, writer);
			if (entry.Value != null)
			{
				ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
				SubItemToken valueToken = ProtoWriter.StartSubItem(entry.Value, writer);
				WriteProtoDataBody(entry.Value, writer);
				ProtoWriter.EndSubItem(valueToken, writer);
			}
			ProtoWriter.EndSubItem(token, writer);
		}
	}

	private static void WriteProtoDataBody(ProtoData data, ProtoWriter writer)
	{
		List<Type> chain = new List<Type>();
		for (Type t = data.GetType(); t != typeof(ProtoData); t = t.BaseType)
		{
			chain.Insert(0, t);
		}
		if (chain.Count > 0)
		{
			WriteLevel(data, chain, 0, writer);
		}
		if (data.id != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
			ProtoWriter.WriteString(data.id, writer);
		}
	}

	/// <summary>
	/// Writes chain[index]'s subtype message: the next level's message first, then the fields that
	/// level declares.
	/// </summary>
	private static void WriteLevel(object value, List<Type> chain, int index, ProtoWriter writer)
	{
		Type levelType = chain[index];
		ProtoWriter.WriteFieldHeader(SubtypeTag(levelType), WireType.String, writer);
		SubItemToken token = ProtoWriter.StartSubItem(new object(), writer);
		if (index + 1 < chain.Count)
		{
			WriteLevel(value, chain, index + 1, writer);
		}
		WriteMembers(value, DeclaredMembers(levelType), writer);
		ProtoWriter.EndSubItem(token, writer);
	}

	#endregion

	#region Readers the other parts call

	/// <summary>
	/// A float field: fixed32 as protobuf-net writes it (ReadSingle also takes fixed64).
	/// </summary>
	private static float ReadFloat(ProtoReader reader)
	{
		return reader.ReadSingle();
	}

	private static GoalType ReadGoalType(ProtoReader reader)
	{
		return (GoalType)reader.ReadInt32();
	}

	private static GoalTaskType ReadGoalTaskType(ProtoReader reader)
	{
		return (GoalTaskType)reader.ReadInt32();
	}

	private static AreaOfEffectType ReadAreaOfEffectType(ProtoReader reader)
	{
		return (AreaOfEffectType)reader.ReadInt32();
	}

	private static AreaOfEffectActivationType ReadAreaOfEffectActivationType(ProtoReader reader)
	{
		return (AreaOfEffectActivationType)reader.ReadInt32();
	}

	private static LandExpansionType ReadLandExpansionType(ProtoReader reader)
	{
		return (LandExpansionType)reader.ReadInt32();
	}

	private static eVehicleType ReadeVehicleType(ProtoReader reader)
	{
		return (eVehicleType)reader.ReadInt32();
	}

	private static PushbackType ReadPushbackType(ProtoReader reader)
	{
		return (PushbackType)reader.ReadInt32();
	}

	private static CityProjectCategory ReadCityProjectCategory(ProtoReader reader)
	{
		return (CityProjectCategory)reader.ReadInt32();
	}

	private static SetpieceAnimationEndCondition ReadSetpieceAnimationEndCondition(ProtoReader reader)
	{
		return (SetpieceAnimationEndCondition)reader.ReadInt32();
	}

	private static SetpiecePeepAnimationPeepTarget ReadSetpiecePeepAnimationPeepTarget(ProtoReader reader)
	{
		return (SetpiecePeepAnimationPeepTarget)reader.ReadInt32();
	}

	/// <summary>
	/// Called inside the pair's sub-item: key = 1, value = 2.
	/// </summary>
	private static KeyValuePair<int, int> ReadKeyValuePair_Int32_Int32_(ProtoReader reader)
	{
		return ReadPairFields(reader, r => r.ReadInt32(), r => r.ReadInt32());
	}

	private static KeyValuePair<float, float> ReadKeyValuePair_Single_Single_(ProtoReader reader)
	{
		return ReadPairFields(reader, ReadFloat, ReadFloat);
	}

	/// <summary>
	/// Called with the first entry's header consumed and no sub-item open: reads that entry and every
	/// following entry of the same field, each one { ProtoItemTier key = 1; float value = 2; }.
	/// </summary>
	private static Dictionary<ProtoItemTier, float> ReadDictionary_ProtoItemTier_Single_(ProtoReader reader)
	{
		Dictionary<ProtoItemTier, float> result = new Dictionary<ProtoItemTier, float>();
		foreach (KeyValuePair<ProtoItemTier, float> entry in ReadRepeated(reader, r => ReadPairFields(r, e => (ProtoItemTier)e.ReadInt32(), ReadFloat)))
		{
			result[entry.Key] = entry.Value;
		}
		return result;
	}

	private static ProtoExpression ReadProtoExpression(ProtoReader reader)
	{
		ProtoExpression result = new ProtoExpression();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			if (fieldNumber == 1)
			{
				result.expression = reader.ReadString();
			}
			else
			{
				reader.SkipField();
			}
		}
		return result;
	}

	private static ProtoItemAmount ReadProtoItemAmount(ProtoReader reader)
	{
		ProtoItemAmount result = new ProtoItemAmount();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 1:
				result.item = reader.ReadString();
				break;
			case 2:
				result.amount = reader.ReadInt32();
				break;
			default:
				reader.SkipField();
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Called inside the pair's sub-item: key = 1, value = 2.
	/// </summary>
	private static KeyValuePair<TKey, TValue> ReadPairFields<TKey, TValue>(ProtoReader reader, Func<ProtoReader, TKey> readKey, Func<ProtoReader, TValue> readValue)
	{
		TKey key = default(TKey);
		TValue value = default(TValue);
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 1:
				key = readKey(reader);
				break;
			case 2:
				value = readValue(reader);
				break;
			default:
				reader.SkipField();
				break;
			}
		}
		return new KeyValuePair<TKey, TValue>(key, value);
	}

	/// <summary>
	/// One message field: opens its sub-item, reads it and closes it.
	/// </summary>
	private static T ReadSubItem<T>(ProtoReader reader, Func<ProtoReader, T> read)
	{
		SubItemToken token = ProtoReader.StartSubItem(reader);
		T result = read(reader);
		ProtoReader.EndSubItem(token, reader);
		return result;
	}

	/// <summary>
	/// Called with the first element's header consumed: reads that message and every following
	/// element of the same field.
	/// </summary>
	private static T[] ReadRepeated<T>(ProtoReader reader, Func<ProtoReader, T> read)
	{
		List<T> list = new List<T>();
		int fieldNumber = reader.FieldNumber;
		do
		{
			list.Add(ReadSubItem(reader, read));
		}
		while (reader.TryReadFieldHeader(fieldNumber));
		return list.ToArray();
	}

	private static ProtoItemAmount[] ReadRepeatedProtoItemAmount(ProtoReader reader)
	{
		return ReadRepeated(reader, ReadProtoItemAmount);
	}

	private static ProtoInvestment ReadProtoInvestment(ProtoReader reader)
	{
		ProtoInvestment result = new ProtoInvestment();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 1:
				result.costs = ReadRepeatedProtoItemAmount(reader);
				break;
			case 2:
				result.rewards = ReadRepeatedProtoItemAmount(reader);
				break;
			case 3:
				result.timeInSeconds = reader.ReadInt32();
				break;
			case 4:
				result.unlockPreReq = ReadSubItem(reader, ReadProtoMultiPreReqInfo);
				break;
			default:
				reader.SkipField();
				break;
			}
		}
		return result;
	}

	private static ProtoPreReqInfo ReadProtoPreReqInfo(ProtoReader reader)
	{
		ProtoPreReqInfo result = new ProtoPreReqInfo();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 1:
				result.kind = (PreReqKind)reader.ReadInt32();
				break;
			case 2:
				result.id = reader.ReadString();
				break;
			case 3:
				result.count = reader.ReadInt32();
				break;
			default:
				reader.SkipField();
				break;
			}
		}
		return result;
	}

	private static ProtoMultiPreReqInfo ReadProtoMultiPreReqInfo(ProtoReader reader)
	{
		ProtoMultiPreReqInfo result = new ProtoMultiPreReqInfo();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			if (fieldNumber != 1)
			{
				reader.SkipField();
				continue;
			}
			result.infos = ReadRepeated(reader, ReadProtoPreReqInfo);
		}
		return result;
	}

	private static ProtoPlusCapPreReq ReadProtoPlusCapPreReq(ProtoReader reader)
	{
		ProtoPlusCapPreReq result = new ProtoPlusCapPreReq();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 1:
				result.plusCapAmount = reader.ReadInt32();
				break;
			case 2:
				result.plusCapPreReq = ReadSubItem(reader, ReadProtoPreReqInfo);
				break;
			default:
				reader.SkipField();
				break;
			}
		}
		return result;
	}

	private static ProtoHCConversionTier ReadProtoHCConversionTier(ProtoReader reader)
	{
		return (ProtoHCConversionTier)ReadContract(typeof(ProtoHCConversionTier), reader);
	}

	private static ProtoLandmark ReadProtoLandmark(ProtoReader reader)
	{
		return (ProtoLandmark)ReadContract(typeof(ProtoLandmark), reader);
	}

	private static ProtoDrainerCityProject ReadProtoDrainerCityProject(ProtoReader reader)
	{
		return (ProtoDrainerCityProject)ReadContract(typeof(ProtoDrainerCityProject), reader);
	}

	private static ProtoCityProjectDataTableRow ReadProtoCityProjectDataTableRow(ProtoReader reader)
	{
		return (ProtoCityProjectDataTableRow)ReadContract(typeof(ProtoCityProjectDataTableRow), reader);
	}

	#endregion

	#region Contract readers and writers

	private class ContractMember
	{
		public int tag;
		public Type type;
		public FieldInfo field;
		public PropertyInfo property;

		public object Get(object target)
		{
			return field != null ? field.GetValue(target) : property.GetValue(target, null);
		}

		public void Set(object target, object value)
		{
			if (field != null)
			{
				field.SetValue(target, value);
			}
			else if (property.CanWrite)
			{
				property.SetValue(target, value, null);
			}
		}
	}

	private static Dictionary<Type, Dictionary<int, Type>> _subtypes;
	private static Dictionary<Type, Func<ProtoReader, object>> _generatedReaders;
	private static readonly Dictionary<Type, Dictionary<int, ContractMember>> _flatMembers = new Dictionary<Type, Dictionary<int, ContractMember>>();
	private static readonly Dictionary<Type, List<ContractMember>> _declaredMembers = new Dictionary<Type, List<ContractMember>>();

	/// <summary>
	/// The subtypes registered under a type by their ProtoDerivedFromData tags.
	/// </summary>
	private static Dictionary<int, Type> SubtypesOf(Type type)
	{
		if (_subtypes == null)
		{
			Dictionary<Type, Dictionary<int, Type>> subtypes = new Dictionary<Type, Dictionary<int, Type>>();
			foreach (Type t in typeof(ProtoData).Assembly.GetTypes())
			{
				foreach (ProtoDerivedFromData attribute in t.GetCustomAttributes(typeof(ProtoDerivedFromData), false))
				{
					AddSubtype(subtypes, attribute.baseType, attribute.tag, t);
				}
			}
			AddSubtype(subtypes, typeof(ProtoData), PROTO_LEVEL_TAG, typeof(ProtoLevel));
			_subtypes = subtypes;
		}
		Dictionary<int, Type> result;
		if (!_subtypes.TryGetValue(type, out result))
		{
			result = new Dictionary<int, Type>();
			_subtypes[type] = result;
		}
		return result;
	}

	private static void AddSubtype(Dictionary<Type, Dictionary<int, Type>> subtypes, Type baseType, int tag, Type type)
	{
		Dictionary<int, Type> byTag;
		if (!subtypes.TryGetValue(baseType, out byTag))
		{
			byTag = new Dictionary<int, Type>();
			subtypes[baseType] = byTag;
		}
		byTag[tag] = type;
	}

	private static int SubtypeTag(Type type)
	{
		foreach (KeyValuePair<int, Type> entry in SubtypesOf(type.BaseType))
		{
			if (entry.Value == type)
			{
				return entry.Key;
			}
		}
		throw new InvalidOperationException(type.Name + " has no subtype tag under " + type.BaseType.Name);
	}

	/// <summary>
	/// Reads a message of the given type with its own reader from the other parts when it has one
	/// (ReadX for type X), otherwise from its contract.
	/// </summary>
	private static object ReadObject(Type type, ProtoReader reader)
	{
		if (_generatedReaders == null)
		{
			Dictionary<Type, Func<ProtoReader, object>> readers = new Dictionary<Type, Func<ProtoReader, object>>();
			foreach (MethodInfo method in typeof(SVProtoSerializer2).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 1 && parameters[0].ParameterType == typeof(ProtoReader)
					&& method.ReturnType.IsClass && method.Name == "Read" + method.ReturnType.Name)
				{
					MethodInfo reader_ = method;
					readers[method.ReturnType] = r => reader_.Invoke(null, new object[] { r });
				}
			}
			_generatedReaders = readers;
		}
		Func<ProtoReader, object> generated;
		if (_generatedReaders.TryGetValue(type, out generated))
		{
			try
			{
				return generated(reader);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
		return ReadContract(type, reader);
	}

	/// <summary>
	/// Every [ProtoMember] of the type and its bases below ProtoData, by tag; the most derived
	/// declaration of a tag wins.
	/// </summary>
	private static Dictionary<int, ContractMember> FlatMembers(Type type)
	{
		Dictionary<int, ContractMember> result;
		if (!_flatMembers.TryGetValue(type, out result))
		{
			result = new Dictionary<int, ContractMember>();
			for (Type t = type; t != null && t != typeof(ProtoData) && t != typeof(object); t = t.BaseType)
			{
				foreach (ContractMember member in DeclaredMembers(t))
				{
					if (!result.ContainsKey(member.tag))
					{
						result[member.tag] = member;
					}
				}
			}
			_flatMembers[type] = result;
		}
		return result;
	}

	/// <summary>
	/// The [ProtoMember] fields and properties the type itself declares, in tag order.
	/// </summary>
	private static List<ContractMember> DeclaredMembers(Type type)
	{
		List<ContractMember> result;
		if (!_declaredMembers.TryGetValue(type, out result))
		{
			result = new List<ContractMember>();
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			foreach (FieldInfo field in type.GetFields(flags))
			{
				ProtoMemberAttribute attribute = (ProtoMemberAttribute)Attribute.GetCustomAttribute(field, typeof(ProtoMemberAttribute));
				if (attribute != null)
				{
					result.Add(new ContractMember { tag = attribute.Tag, type = field.FieldType, field = field });
				}
			}
			foreach (PropertyInfo property in type.GetProperties(flags))
			{
				ProtoMemberAttribute attribute = (ProtoMemberAttribute)Attribute.GetCustomAttribute(property, typeof(ProtoMemberAttribute));
				if (attribute != null)
				{
					result.Add(new ContractMember { tag = attribute.Tag, type = property.PropertyType, property = property });
				}
			}
			result.Sort((a, b) => a.tag.CompareTo(b.tag));
			_declaredMembers[type] = result;
		}
		return result;
	}

	/// <summary>
	/// Reads a message from the type's contract, flattened like the other parts' readers: fields of
	/// the type and of its bases below ProtoData, and subtype fields that replace the result.
	/// </summary>
	private static object ReadContract(Type type, ProtoReader reader)
	{
		object result = Activator.CreateInstance(type);
		Dictionary<int, ContractMember> members = FlatMembers(type);
		Dictionary<int, Type> subtypes = SubtypesOf(type);
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			Type subtype;
			ContractMember member;
			if (subtypes.TryGetValue(fieldNumber, out subtype))
			{
				result = ReadSubItem(reader, r => ReadObject(subtype, r));
			}
			else if (members.TryGetValue(fieldNumber, out member))
			{
				member.Set(result, ReadMemberValue(member.type, reader));
			}
			else
			{
				reader.SkipField();
			}
		}
		return result;
	}

	private static Type ElementType(Type type)
	{
		if (type.IsArray)
		{
			return type.GetElementType();
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			return type.GetGenericArguments()[0];
		}
		return null;
	}

	private static bool IsDictionary(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
	}

	private static bool IsKeyValuePair(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
	}

	/// <summary>
	/// Reads a member's value with its header already consumed; a repeated member reads every
	/// following element of the same field.
	/// </summary>
	private static object ReadMemberValue(Type type, ProtoReader reader)
	{
		Type elementType = ElementType(type);
		if (elementType != null && type != typeof(byte[]))
		{
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
			int fieldNumber = reader.FieldNumber;
			if (reader.WireType == WireType.String && ScalarWireType(elementType) != WireType.String)
			{
				// Packed scalars: one length-delimited block.
				SubItemToken token = ProtoReader.StartSubItem(reader);
				while (ProtoReader.HasSubValue(ScalarWireType(elementType), reader))
				{
					list.Add(ReadValue(elementType, reader));
				}
				ProtoReader.EndSubItem(token, reader);
			}
			else
			{
				do
				{
					list.Add(ReadValue(elementType, reader));
				}
				while (reader.TryReadFieldHeader(fieldNumber));
			}
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(elementType, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			return list;
		}
		if (IsDictionary(type))
		{
			IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
			Type[] arguments = type.GetGenericArguments();
			int fieldNumber = reader.FieldNumber;
			do
			{
				object key;
				object value;
				ReadPair(arguments[0], arguments[1], reader, out key, out value);
				dictionary[key] = value;
			}
			while (reader.TryReadFieldHeader(fieldNumber));
			return dictionary;
		}
		return ReadValue(type, reader);
	}

	private static void ReadPair(Type keyType, Type valueType, ProtoReader reader, out object key, out object value)
	{
		key = DefaultOf(keyType);
		value = DefaultOf(valueType);
		SubItemToken token = ProtoReader.StartSubItem(reader);
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			if (fieldNumber == 1)
			{
				key = ReadValue(keyType, reader);
			}
			else if (fieldNumber == 2)
			{
				value = ReadValue(valueType, reader);
			}
			else
			{
				reader.SkipField();
			}
		}
		ProtoReader.EndSubItem(token, reader);
	}

	private static object DefaultOf(Type type)
	{
		return type.IsValueType ? Activator.CreateInstance(type) : null;
	}

	private static WireType ScalarWireType(Type type)
	{
		if (type == typeof(float))
		{
			return WireType.Fixed32;
		}
		if (type == typeof(double))
		{
			return WireType.Fixed64;
		}
		if (type == typeof(int) || type == typeof(long) || type == typeof(bool) || type.IsEnum)
		{
			return WireType.Variant;
		}
		return WireType.String;
	}

	/// <summary>
	/// Reads one value of a single (not repeated) type at the current field.
	/// </summary>
	private static object ReadValue(Type type, ProtoReader reader)
	{
		if (type == typeof(string))
		{
			return reader.ReadString();
		}
		if (type == typeof(int))
		{
			return reader.ReadInt32();
		}
		if (type == typeof(long))
		{
			return reader.ReadInt64();
		}
		if (type == typeof(bool))
		{
			return reader.ReadBoolean();
		}
		if (type == typeof(float))
		{
			return ReadFloat(reader);
		}
		if (type == typeof(double))
		{
			return reader.ReadDouble();
		}
		if (type.IsEnum)
		{
			return Enum.ToObject(type, reader.ReadInt32());
		}
		if (type == typeof(byte[]))
		{
			return ProtoReader.AppendBytes(null, reader);
		}
		if (IsKeyValuePair(type))
		{
			Type[] arguments = type.GetGenericArguments();
			object key;
			object value;
			ReadPair(arguments[0], arguments[1], reader, out key, out value);
			return Activator.CreateInstance(type, key, value);
		}
		return type == typeof(ProtoData) ? ReadSubItem(reader, ReadProtoData) : ReadSubItem(reader, r => ReadObject(type, r));
	}

	/// <summary>
	/// Writes the given members of value; null values are left out.
	/// </summary>
	private static void WriteMembers(object value, List<ContractMember> members, ProtoWriter writer)
	{
		for (int i = 0; i < members.Count; i++)
		{
			object memberValue = members[i].Get(value);
			if (memberValue != null)
			{
				WriteMemberValue(members[i].tag, members[i].type, memberValue, writer);
			}
		}
	}

	private static void WriteMemberValue(int tag, Type type, object value, ProtoWriter writer)
	{
		Type elementType = ElementType(type);
		if (elementType != null && type != typeof(byte[]))
		{
			foreach (object element in (IEnumerable)value)
			{
				if (element != null)
				{
					WriteValue(tag, elementType, element, writer);
				}
			}
			return;
		}
		if (IsDictionary(type))
		{
			Type[] arguments = type.GetGenericArguments();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				WritePair(tag, arguments[0], arguments[1], entry.Key, entry.Value, writer);
			}
			return;
		}
		WriteValue(tag, type, value, writer);
	}

	private static void WritePair(int tag, Type keyType, Type valueType, object key, object value, ProtoWriter writer)
	{
		ProtoWriter.WriteFieldHeader(tag, WireType.String, writer);
		SubItemToken token = ProtoWriter.StartSubItem(new object(), writer);
		WriteValue(1, keyType, key, writer);
		if (value != null)
		{
			WriteValue(2, valueType, value, writer);
		}
		ProtoWriter.EndSubItem(token, writer);
	}

	private static void WriteValue(int tag, Type type, object value, ProtoWriter writer)
	{
		if (type == typeof(string))
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.String, writer);
			ProtoWriter.WriteString((string)value, writer);
		}
		else if (type == typeof(int) || type.IsEnum)
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.Variant, writer);
			ProtoWriter.WriteInt32(Convert.ToInt32(value), writer);
		}
		else if (type == typeof(long))
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.Variant, writer);
			ProtoWriter.WriteInt64((long)value, writer);
		}
		else if (type == typeof(bool))
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.Variant, writer);
			ProtoWriter.WriteBoolean((bool)value, writer);
		}
		else if (type == typeof(float))
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.Fixed32, writer);
			ProtoWriter.WriteSingle((float)value, writer);
		}
		else if (type == typeof(double))
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.Fixed64, writer);
			ProtoWriter.WriteDouble((double)value, writer);
		}
		else if (type == typeof(byte[]))
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.String, writer);
			ProtoWriter.WriteBytes((byte[])value, writer);
		}
		else if (IsKeyValuePair(type))
		{
			Type[] arguments = type.GetGenericArguments();
			WritePair(tag, arguments[0], arguments[1], type.GetProperty("Key").GetValue(value, null), type.GetProperty("Value").GetValue(value, null), writer);
		}
		else
		{
			ProtoWriter.WriteFieldHeader(tag, WireType.String, writer);
			SubItemToken token = ProtoWriter.StartSubItem(value, writer);
			if (value is ProtoData)
			{
				// A record nested in another one is written with its subtype levels, like a database
				// entry; its reader replaces the result at each subtype field.
				WriteNestedData((ProtoData)value, type, writer);
			}
			else if (value is ProtoExpression)
			{
				WriteValue(1, typeof(string), ((ProtoExpression)value).expression ?? string.Empty, writer);
			}
			else
			{
				WriteMembers(value, new List<ContractMember>(FlatMembers(value.GetType()).Values), writer);
			}
			ProtoWriter.EndSubItem(token, writer);
		}
	}

	/// <summary>
	/// A record held in a field of declared type fieldType: the levels below fieldType as subtype
	/// messages, then the fields of fieldType and its bases below ProtoData.
	/// </summary>
	private static void WriteNestedData(ProtoData data, Type fieldType, ProtoWriter writer)
	{
		if (fieldType == typeof(ProtoData))
		{
			WriteProtoDataBody(data, writer);
			return;
		}
		List<Type> chain = new List<Type>();
		for (Type t = data.GetType(); t != fieldType; t = t.BaseType)
		{
			chain.Insert(0, t);
		}
		if (chain.Count > 0)
		{
			WriteLevel(data, chain, 0, writer);
		}
		List<ContractMember> members = new List<ContractMember>(FlatMembers(fieldType).Values);
		members.Sort((a, b) => a.tag.CompareTo(b.tag));
		WriteMembers(data, members, writer);
	}

	#endregion
}
