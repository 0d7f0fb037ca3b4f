using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using LitJson;

/// <summary>
/// Builds the game data file from its readable source: reads the JSON list of records
/// (src/Resources/ProtoDatabase.json), makes each record's ProtoData object by reflection over the
/// game's own classes, and writes the database with the game's serializer (SVProtoSerializer2),
/// then reads it back through SVProtoDatabase to check that every record survives.
///
/// A record is { "type": "&lt;ProtoData class&gt;", "id": "...", "&lt;field&gt;": value, ... }; it is stored
/// under its id. Fields and properties are found by name on the record's class and its bases.
/// A value is converted to the member's declared type: numbers and bools as such, enums by name,
/// arrays and lists from JSON lists, dictionaries from JSON objects (keys converted like values),
/// a KeyValuePair from { "key": k, "value": v } or [k, v], a class with a constructor taking one
/// string (ProtoExpression) from a string, byte[] from base64, any other class from a JSON object
/// of its members; a nested object may name its own "type" when the member's type is a base class.
/// A record whose class has a member called "type" names its class under "class" instead.
///
/// Usage: ProtoDatabaseBuilder &lt;input.json&gt; &lt;output.bytes&gt;
/// </summary>
public static class Program
{
	private const string TYPE_KEY = "type";
	private const string CLASS_KEY = "class";

	private static readonly Assembly _gameAssembly = typeof(ProtoData).Assembly;

	public static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: ProtoDatabaseBuilder <input.json> <output.bytes>");
			return 2;
		}
		try
		{
			ProtoDatabase database = ReadRecords(args[0]);
			byte[] bytes;
			using (MemoryStream stream = new MemoryStream())
			{
				new SVProtoSerializer2().Serialize(stream, database);
				bytes = stream.ToArray();
			}
			CheckReadBack(database, bytes);
			File.WriteAllBytes(args[1], bytes);
			Console.WriteLine("wrote " + database.datas.Count + " records, " + bytes.Length + " bytes, to " + args[1]);
			return 0;
		}
		catch (BuildException e)
		{
			Console.Error.WriteLine("error: " + e.Message);
			return 1;
		}
	}

	private static ProtoDatabase ReadRecords(string path)
	{
		JsonData root;
		try
		{
			root = JsonMapper.ToObject(File.ReadAllText(path));
		}
		catch (JsonException e)
		{
			throw new BuildException(path + ": not valid JSON: " + e.Message);
		}
		if (root == null || !root.IsArray)
		{
			throw new BuildException(path + ": expected a JSON list of records");
		}
		ProtoDatabase database = new ProtoDatabase();
		database.datas = new Dictionary<string, ProtoData>();
		for (int i = 0; i < root.Count; i++)
		{
			JsonData record = root[i];
			string where = "record " + i;
			if (record == null || !record.IsObject || !(record.ContainsKey(TYPE_KEY) || record.ContainsKey(CLASS_KEY)))
			{
				throw new BuildException(where + ": expected an object with a \"type\"");
			}
			if (record.ContainsKey("id") && record["id"] != null && record["id"].IsString)
			{
				where += " (" + (string)record["id"] + ")";
			}
			ProtoData data = (ProtoData)Build(typeof(ProtoData), record, where);
			if (string.IsNullOrEmpty(data.id))
			{
				throw new BuildException(where + ": no id");
			}
			if (database.datas.ContainsKey(data.id))
			{
				throw new BuildException(where + ": id used twice");
			}
			database.datas[data.id] = data;
		}
		return database;
	}

	/// <summary>
	/// Every record read back from the bytes must be there, under its id, with its own type.
	/// </summary>
	private static void CheckReadBack(ProtoDatabase written, byte[] bytes)
	{
		SVProtoDatabase read = SVProtoDatabase.LoadFromBytes(bytes);
		foreach (KeyValuePair<string, ProtoData> entry in written.datas)
		{
			ProtoData back;
			if (read.protoDB == null || read.protoDB.datas == null || !read.protoDB.datas.TryGetValue(entry.Key, out back) || back == null)
			{
				throw new BuildException(entry.Key + ": missing when the file is read back");
			}
			if (back.GetType() != entry.Value.GetType())
			{
				throw new BuildException(entry.Key + ": read back as " + back.GetType().Name + ", written as " + entry.Value.GetType().Name);
			}
		}
	}

	private static object Build(Type declared, JsonData json, string where)
	{
		Type type = declared;
		string classKey = json.ContainsKey(CLASS_KEY) ? CLASS_KEY : TYPE_KEY;
		if (json.ContainsKey(classKey))
		{
			string typeName = (string)json[classKey];
			type = _gameAssembly.GetType(typeName);
			if (type == null || !declared.IsAssignableFrom(type))
			{
				throw new BuildException(where + ": \"" + typeName + "\" is not a " + declared.Name);
			}
		}
		if (type.IsAbstract || type.IsInterface)
		{
			throw new BuildException(where + ": cannot make a " + type.Name);
		}
		object result = Activator.CreateInstance(type, true);
		foreach (string key in json.Keys)
		{
			if (key == classKey)
			{
				continue;
			}
			SetMember(result, key, json[key], where);
		}
		return result;
	}

	private static void SetMember(object target, string name, JsonData json, string where)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			PropertyInfo property = t.GetProperty(name, flags);
			if (property != null && property.GetIndexParameters().Length == 0)
			{
				if (!property.CanWrite)
				{
					throw new BuildException(where + ": " + name + " cannot be set");
				}
				property.SetValue(target, Convert(property.PropertyType, json, where + "." + name));
				return;
			}
			FieldInfo field = t.GetField(name, flags);
			if (field != null)
			{
				field.SetValue(target, Convert(field.FieldType, json, where + "." + name));
				return;
			}
		}
		throw new BuildException(where + ": " + target.GetType().Name + " has no member " + name);
	}

	private static object Convert(Type type, JsonData json, string where)
	{
		if (json == null)
		{
			if (type.IsValueType)
			{
				throw new BuildException(where + ": null for a " + type.Name);
			}
			return null;
		}
		if (type == typeof(string))
		{
			return json.IsString ? (string)json : Scalar(json, where).ToString();
		}
		if (type.IsEnum)
		{
			if (json.IsInt)
			{
				return Enum.ToObject(type, (int)json);
			}
			string text = json.IsString ? (string)json : null;
			if (text == null || !Enum.IsDefined(type, text))
			{
				throw new BuildException(where + ": " + json.ToJson() + " is not a " + type.Name);
			}
			return Enum.Parse(type, text);
		}
		if (type.IsPrimitive || type == typeof(decimal))
		{
			object value = Scalar(json, where);
			try
			{
				if (type == typeof(bool) && value is string)
				{
					return bool.Parse((string)value);
				}
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
			{
				throw new BuildException(where + ": " + json.ToJson() + " is not a " + type.Name);
			}
		}
		if (type == typeof(byte[]))
		{
			return System.Convert.FromBase64String(Text(json, where));
		}
		if (type.IsArray)
		{
			IList items = ConvertList(type.GetElementType(), json, where);
			Array array = Array.CreateInstance(type.GetElementType(), items.Count);
			items.CopyTo(array, 0);
			return array;
		}
		if (type.IsGenericType)
		{
			Type definition = type.GetGenericTypeDefinition();
			Type[] arguments = type.GetGenericArguments();
			if (definition == typeof(List<>))
			{
				return ConvertList(arguments[0], json, where);
			}
			if (definition == typeof(Dictionary<,>))
			{
				if (!json.IsObject)
				{
					throw new BuildException(where + ": expected an object");
				}
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (string key in json.Keys)
				{
					dictionary[Convert(arguments[0], new JsonData(key), where + "[" + key + "]")] = Convert(arguments[1], json[key], where + "[" + key + "]");
				}
				return dictionary;
			}
			if (definition == typeof(KeyValuePair<,>))
			{
				JsonData key;
				JsonData value;
				if (json.IsArray && json.Count == 2)
				{
					key = json[0];
					value = json[1];
				}
				else if (json.IsObject && json.ContainsKey("key") && json.ContainsKey("value"))
				{
					key = json["key"];
					value = json["value"];
				}
				else
				{
					throw new BuildException(where + ": expected [key, value] or {\"key\", \"value\"}");
				}
				return Activator.CreateInstance(type, Convert(arguments[0], key, where + ".key"), Convert(arguments[1], value, where + ".value"));
			}
		}
		if (json.IsString && type.GetConstructor(new Type[] { typeof(string) }) != null)
		{
			return Activator.CreateInstance(type, (string)json);
		}
		if (json.IsObject && (type.IsClass || type.IsValueType))
		{
			return Build(type, json, where);
		}
		throw new BuildException(where + ": cannot make a " + type.Name + " from " + json.ToJson());
	}

	private static IList ConvertList(Type elementType, JsonData json, string where)
	{
		if (!json.IsArray)
		{
			throw new BuildException(where + ": expected a list");
		}
		IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
		for (int i = 0; i < json.Count; i++)
		{
			list.Add(Convert(elementType, json[i], where + "[" + i + "]"));
		}
		return list;
	}

	private static object Scalar(JsonData json, string where)
	{
		if (json.IsInt)
		{
			return (int)json;
		}
		if (json.IsLong)
		{
			return (long)json;
		}
		if (json.IsDouble)
		{
			return ((double)json).ToString("R", CultureInfo.InvariantCulture);
		}
		if (json.IsBoolean)
		{
			return (bool)json ? "true" : "false";
		}
		if (json.IsString)
		{
			return (string)json;
		}
		throw new BuildException(where + ": expected a plain value, got " + json.ToJson());
	}

	private static string Text(JsonData json, string where)
	{
		if (!json.IsString)
		{
			throw new BuildException(where + ": expected a string");
		}
		return (string)json;
	}

	private sealed class BuildException : Exception
	{
		public BuildException(string message) : base(message)
		{
		}
	}
}
