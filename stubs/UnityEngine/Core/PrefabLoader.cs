// Part of the engine stand-in: reads the prefabs (and scriptable-object assets) that Resources.Load finds under
// src/Resources, and makes the blank placeholders that stand for art. The format is plain JSON, one file per asset:
//
// <path>.prefab - one GameObject tree:
//   {
//     "name": "Dialog",            name of the object (the root defaults to the file name)
//     "active": true,              activeSelf (default true)
//     "layer": 13, "tag": "...",    (defaults 0 and "Untagged")
//     "position": [x, y, z],       local position (default 0,0,0)
//     "rotation": [x, y, z],       local rotation as euler angles in degrees (default 0,0,0)
//     "scale": [x, y, z],          local scale (default 1,1,1)
//     "components": [              the components besides the Transform, in order
//       { "type": "UILabel", "fields": { "mText": "Hello", "mWidth": 200 } }
//     ],
//     "children": [ { ...the same shape... } ]
//   }
//   "type" is a component class by simple name (game types, NGUI and engine stand-ins) or by full name when the
//   simple name is ambiguous. A component that [RequireComponent]s another gets it added if the file lists none.
//   "fields" sets serialized fields by name: public or [SerializeField] fields of the class or its bases (the
//   NGUI stand-ins' mText, mWidth...; any field of an engine stand-in), the same fields that Instantiate copies.
//   A value is read by the field's declared type:
//     numbers, strings, bools       as they are;
//     enums                         by name ("Center", "A, B" for flags) or by number;
//     Vector2/3/4, Color, Color32,  an array of numbers handed to the type's constructor of that many numbers
//     Rect, Quaternion              ([x,y,z], [r,g,b] or [r,g,b,a], [x,y,width,height]); a Quaternion also
//                                   takes [x,y,z] as euler angles;
//     arrays and List<T>            a JSON array of values of the element type;
//     [Serializable] classes and    a JSON object of their fields, read the same way (e.g. a UIViewController,
//     structs                       or an SVInterfaceComponent subclass whose "_component" is a ref below);
//     engine objects                {"ref": "Child/Path"} an object of this prefab, by path from the root ("" is
//                                   the root): the GameObject, its Transform, or its component of the field's
//                                   type; {"ref": "Child/Path", "component": "UILabel"} names the component
//                                   (for fields declared as Object or a base class);
//                                   {"asset": "UIPrefabs/X"} another Resources asset, loaded as the field's type
//                                   (a prefab's GameObject or root component, a TextAsset, a placeholder for art);
//     null                          null (or the default value).
//   A mistake (an unknown class or field, a value of the wrong kind, a ref that finds nothing) is logged as an
//   error naming the file, and that field keeps its default.
//   A loaded prefab is an asset: its objects are not in the scene (FindObjectsOfType, GameObject.Find, cameras
//   and physics do not see them) and its scripts get no Awake/OnEnable/Start. Object.Instantiate clones it into
//   the scene, where the clone's references to the prefab's own objects point at the clone's objects.
//
// <path>.asset - one ScriptableObject: { "type": "ColorTintPaletteLibrary", "fields": { ...as above... } }
//
// Art that is not shipped (textures, materials, shaders, meshes, sounds, animation clips) loads as a blank placeholder of
// the kind asked for, named after the file (a texture is 1x1 and clear). A missing prefab loads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Full and simple class names to component and scriptable-object types; null marks an ambiguous simple name.
		private static Dictionary<string, Type> s_types;

		// One asset being read: where it came from (for messages) and the root that refs start from.
		private sealed class Build
		{
			public string path;
			public GameObject root;
			public readonly List<KeyValuePair<object, JsonData>> pending = new List<KeyValuePair<object, JsonData>>();
		}

		// Reads a prefab file. The root is handed to store (the cache) before the fields are set, so that the
		// prefab's references to other assets, even to itself, resolve.
		internal static GameObject LoadPrefab(string path, string file, Action<GameObject> store)
		{
			JsonData data = Parse(path, file);
			if (data == null)
			{
				return null;
			}
			if (!data.IsObject)
			{
				Debug.LogError("Prefab " + path + ": the file is not a JSON object.");
				return null;
			}
			Build build = new Build { path = path };
			try
			{
				build.root = CreateObject(data, null, Path.GetFileName(path), build);
			}
			catch (Exception e) when (e is InvalidCastException || e is InvalidOperationException)
			{
				// A value of the wrong JSON kind ("layer": "UI", a child that is not an object...).
				Debug.LogError("Prefab " + path + " cannot be read: " + e.Message);
				return null;
			}
			store(build.root);
			foreach (KeyValuePair<object, JsonData> item in build.pending)
			{
				SetFields(item.Key, item.Key.GetType(), item.Value, build, item.Key.GetType().Name);
			}
			return build.root;
		}

		internal static ScriptableObject LoadScriptableObject(string path, string file, Action<ScriptableObject> store)
		{
			JsonData data = Parse(path, file);
			if (data == null)
			{
				return null;
			}
			Type type = data.IsObject && data.ContainsKey("type") ? FindType(Text(data["type"]), path) : null;
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Debug.LogError("Asset " + path + ": \"type\" must name a ScriptableObject class.");
				return null;
			}
			ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
			asset.name = Path.GetFileName(path);
			store(asset);
			if (data.ContainsKey("fields"))
			{
				SetFields(asset, type, data["fields"], new Build { path = path }, type.Name);
			}
			return asset;
		}

		// A blank stand-in for art of that kind, or null when the kind is not art.
		internal static Object Placeholder(string path, Type type)
		{
			Object art = null;
			if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				art = new Texture2D(1, 1);
			}
			else if (type == typeof(Material))
			{
				art = new Material((Shader)null);
			}
			else if (type == typeof(Shader))
			{
				art = Shader.Find(Path.GetFileName(path));
			}
			else if (type == typeof(Mesh) || type == typeof(AudioClip) || type == typeof(AnimationClip))
			{
				art = (Object)Activator.CreateInstance(type, true);
			}
			if (art != null)
			{
				art.name = Path.GetFileName(path);
			}
			return art;
		}

		private static JsonData Parse(string path, string file)
		{
			try
			{
				return JsonMapper.ToObject(File.ReadAllText(file));
			}
			catch (Exception e)
			{
				Debug.LogError("Asset " + path + " cannot be read: " + e.Message);
				return null;
			}
		}

		// ---- Objects ----

		private static GameObject CreateObject(JsonData node, Transform parent, string defaultName, Build build)
		{
			GameObject go = new GameObject(node.ContainsKey("name") ? Text(node["name"]) : defaultName);
			go.MakeAsset();
			if (node.ContainsKey("active"))
			{
				go.m_activeSelf = (bool)node["active"];
			}
			if (node.ContainsKey("layer"))
			{
				go.layer = (int)node["layer"];
			}
			if (node.ContainsKey("tag"))
			{
				go.tag = Text(node["tag"]);
			}
			Transform t = go.transform;
			try
			{
				if (node.ContainsKey("position"))
				{
					t.m_localPosition = (Vector3)FromNumbers(node["position"], typeof(Vector3), go.name + ".position");
				}
				if (node.ContainsKey("rotation"))
				{
					t.m_localRotation = Quaternion.Euler((Vector3)FromNumbers(node["rotation"], typeof(Vector3), go.name + ".rotation"));
				}
				if (node.ContainsKey("scale"))
				{
					t.m_localScale = (Vector3)FromNumbers(node["scale"], typeof(Vector3), go.name + ".scale");
				}
			}
			catch (FormatException e)
			{
				Debug.LogError("Prefab " + build.path + ", " + e.Message);
			}
			if (parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			if (node.ContainsKey("components"))
			{
				foreach (JsonData entry in Items(node["components"]))
				{
					AddComponent(go, entry, build);
				}
				AddRequiredComponents(go);
			}
			if (node.ContainsKey("children"))
			{
				foreach (JsonData child in Items(node["children"]))
				{
					CreateObject(child, t, "GameObject", build);
				}
			}
			return go;
		}

		private static void AddComponent(GameObject go, JsonData entry, Build build)
		{
			Type type = entry.IsObject && entry.ContainsKey("type") ? FindType(Text(entry["type"]), build.path) : null;
			if (type == null || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("Prefab " + build.path + ", object " + go.name + ": a component entry needs a \"type\" naming a component class.");
				return;
			}
			Component c = type == typeof(Transform) ? go.transform : (Component)Activator.CreateInstance(type, true);
			if (c != go.transform)
			{
				go.AttachComponent(c);
			}
			if (entry.ContainsKey("fields"))
			{
				build.pending.Add(new KeyValuePair<object, JsonData>(c, entry["fields"]));
			}
		}

		// As the editor adds them when a component that requires another is added.
		private static void AddRequiredComponents(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				foreach (RequireComponent req in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
				{
					foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					{
						if (t != null && !t.IsAbstract && go.GetComponent(t) == null)
						{
							go.AttachComponent((Component)Activator.CreateInstance(t, true));
						}
					}
				}
			}
		}

		// ---- Fields ----

		private static void SetFields(object target, Type type, JsonData fields, Build build, string where)
		{
			if (fields == null || !fields.IsObject)
			{
				Debug.LogError("Asset " + build.path + ", " + where + ": \"fields\" must be a JSON object.");
				return;
			}
			foreach (string key in fields.Keys)
			{
				FieldInfo f = FindField(type, key);
				if (f == null)
				{
					Debug.LogError("Asset " + build.path + ": " + where + " has no serialized field " + key + ".");
					continue;
				}
				try
				{
					f.SetValue(target, Read(fields[key], f.FieldType, build, where + "." + key));
				}
				catch (FormatException e)
				{
					// The field keeps its default.
					Debug.LogError("Asset " + build.path + ", " + e.Message);
				}
			}
		}

		// A field the engine serializes (and Instantiate copies): public or [SerializeField], not readonly; any
		// field of the engine's own classes.
		private static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Fields);
				if (f == null || f.IsLiteral)
				{
					continue;
				}
				bool engine = t.Namespace == "UnityEngine" || t.Namespace != null && t.Namespace.StartsWith("UnityEngine.");
				if (f.IsInitOnly || !engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
				{
					return null;
				}
				return f;
			}
			return null;
		}

		private static object Read(JsonData value, Type type, Build build, string where)
		{
			if (value == null || value.GetJsonType() == JsonType.None)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return Reference(value, type, build, where);
			}
			if (type == typeof(string))
			{
				return value.IsString ? (string)value : value.ToString();
			}
			if (type == typeof(bool))
			{
				if (!value.IsBoolean)
				{
					throw Mismatch(value, type, where, null);
				}
				return (bool)value;
			}
			if (type.IsEnum)
			{
				object parsed;
				if (!value.IsString)
				{
					return Enum.ToObject(type, (long)Number(value, type, where));
				}
				if (!Enum.TryParse(type, (string)value, out parsed))
				{
					throw Mismatch(value, type, where, "no such name");
				}
				return parsed;
			}
			if (type.IsPrimitive)
			{
				return Primitive(value, type, where);
			}
			if ((type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && !value.IsArray)
			{
				throw Mismatch(value, type, where, "a JSON array is needed");
			}
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				List<JsonData> items = Items(value);
				Array array = Array.CreateInstance(element, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(Read(items[i], element, build, where + "[" + i + "]"), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				List<JsonData> items = Items(value);
				for (int i = 0; i < items.Count; i++)
				{
					list.Add(Read(items[i], element, build, where + "[" + i + "]"));
				}
				return list;
			}
			if (value.IsArray && type.IsValueType)
			{
				return FromNumbers(value, type, where);
			}
			if (value.IsObject && !type.IsAbstract && !type.IsInterface)
			{
				object instance = type.IsValueType || type.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
					? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type)
					: Activator.CreateInstance(type, true);
				SetFields(instance, type, value, build, where);
				return instance;
			}
			throw Mismatch(value, type, where, null);
		}

		private static FormatException Mismatch(JsonData value, Type type, string where, string why)
		{
			return new FormatException(where + ": " + value.ToJson() + " is not a " + type.Name + (why != null ? " (" + why + ")" : "") + ".");
		}

		// A vector, color, rect...: the numbers handed to the type's constructor that takes that many.
		private static object FromNumbers(JsonData value, Type type, string where)
		{
			List<JsonData> items = Items(value);
			if (type == typeof(Quaternion) && items.Count == 3)
			{
				return Quaternion.Euler((Vector3)FromNumbers(value, typeof(Vector3), where));
			}
			foreach (ConstructorInfo ctor in type.GetConstructors())
			{
				ParameterInfo[] parameters = ctor.GetParameters();
				if (parameters.Length != items.Count || Array.Exists(parameters, p => !p.ParameterType.IsPrimitive))
				{
					continue;
				}
				object[] args = new object[items.Count];
				for (int i = 0; i < args.Length; i++)
				{
					args[i] = Primitive(items[i], parameters[i].ParameterType, where + "[" + i + "]");
				}
				return ctor.Invoke(args);
			}
			throw Mismatch(value, type, where, "no constructor takes " + items.Count + " numbers");
		}

		// {"ref": path, "component": type} inside the prefab, or {"asset": path} in Resources.
		private static Object Reference(JsonData value, Type type, Build build, string where)
		{
			Object found = null;
			if (value.IsObject && value.ContainsKey("asset"))
			{
				found = Resources.Load(Text(value["asset"]), type);
			}
			else if (value.IsObject && value.ContainsKey("ref") && build.root != null)
			{
				string path = Text(value["ref"]);
				Transform t = path == "" ? build.root.transform : build.root.transform.Find(path);
				if (t != null && value.ContainsKey("component"))
				{
					Type named = FindType(Text(value["component"]), build.path);
					found = named != null ? t.gameObject.GetComponent(named) : null;
				}
				else if (t != null)
				{
					found = type.IsAssignableFrom(typeof(GameObject)) ? t.gameObject : (Object)t.gameObject.GetComponent(type);
				}
			}
			if (found == null || !type.IsInstanceOfType(found))
			{
				throw Mismatch(value, type, where, "nothing found");
			}
			return found;
		}

		// ---- JSON and types ----

		private static List<JsonData> Items(JsonData array)
		{
			List<JsonData> items = new List<JsonData>();
			if (array != null && array.IsArray)
			{
				for (int i = 0; i < array.Count; i++)
				{
					items.Add(array[i]);
				}
			}
			return items;
		}

		private static string Text(JsonData value)
		{
			return value == null ? "" : value.IsString ? (string)value : value.ToString();
		}

		private static double Number(JsonData value, Type type, string where)
		{
			if (value.IsInt)
			{
				return (int)value;
			}
			if (value.IsLong)
			{
				return (long)value;
			}
			if (value.IsDouble)
			{
				return (double)value;
			}
			throw Mismatch(value, type, where, null);
		}

		private static object Primitive(JsonData value, Type type, string where)
		{
			try
			{
				return Convert.ChangeType(Number(value, type, where), type, CultureInfo.InvariantCulture);
			}
			catch (OverflowException)
			{
				throw Mismatch(value, type, where, "out of range");
			}
		}

		private static Type FindType(string name, string path)
		{
			if (s_types == null)
			{
				Dictionary<string, Type> full = new Dictionary<string, Type>();
				Dictionary<string, Type> simple = new Dictionary<string, Type>();
				foreach (Type t in typeof(PrefabLoader).Assembly.GetTypes())
				{
					if (t.IsAbstract || t.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t))
					{
						continue;
					}
					full[t.FullName] = t;
					simple[t.Name] = simple.ContainsKey(t.Name) ? null : t;
				}
				foreach (KeyValuePair<string, Type> pair in simple)
				{
					if (!full.ContainsKey(pair.Key))
					{
						full[pair.Key] = pair.Value;
					}
				}
				s_types = full;
			}
			Type type;
			if (!s_types.TryGetValue(name, out type))
			{
				Debug.LogError("Asset " + path + ": no component or scriptable-object class " + name + ".");
				return null;
			}
			if (type == null)
			{
				Debug.LogError("Asset " + path + ": more than one class is called " + name + "; give its full name.");
			}
			return type;
		}
	}
}
