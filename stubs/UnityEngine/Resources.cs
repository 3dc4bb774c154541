// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset, ScriptableObject): assets are files under the
// Resources root (UNITY_RESOURCES_PATH, default <app folder>/Resources), found by their path without the last
// extension as in Unity ("config.dat" finds "config.dat.bytes"). A text file is a TextAsset; a ScriptableObject
// subclass is filled from a .json (or .asset) file of its serialized fields by Unity's rules (SerializedData
// below); art (image, audio, material, font) gives a blank placeholder named after the file; prefabs and scenes
// are not part of this build, so a GameObject load gives null (unless a test or driver has handed one in with
// SetPrefab), as does a missing asset or one of another type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        string m_Text;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    m_Text = new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
                }
                return m_Text;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // The serialized fields start as Unity leaves them: arrays, lists and serializable classes never null.
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedData.Populate(instance, null, 0);
            return instance;
        }
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".tiff", ".exr", ".hdr" };
        static readonly string[] s_AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".xm", ".mod", ".it", ".s3m" };
        static readonly string[] s_FontExtensions = { ".ttf", ".otf", ".fontsettings" };
        static readonly string[] s_DataExtensions = { ".json", ".asset" };

        // One object per file and type, as Unity hands out the same asset on every load.
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        // Not in Unity: prefabs are not written in this build, so a test or driver that needs one hands in the
        // GameObject that stands for it; Load then gives that object for the path while it lives (null takes it
        // away again).
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        public static void SetPrefab(string path, GameObject prefab)
        {
            if (prefab == null)
            {
                s_Prefabs.Remove(path);
            }
            else
            {
                s_Prefabs[path] = prefab;
            }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            GameObject prefab;
            if (path != null && s_Prefabs.TryGetValue(path, out prefab) && prefab != null && type.IsAssignableFrom(typeof(GameObject)))
            {
                return prefab;
            }
            foreach (string file in FindFiles(path))
            {
                Object asset = LoadFile(file, type);
                if (asset != null)
                {
                    return asset;
                }
            }
            return null;
        }

        // Every asset of the type in the folder and its subfolders (or the one file the path names).
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            List<Object> assets = new List<Object>();
            string folder = FindFolder(path);
            IEnumerable<string> files = folder != null
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                : FindFiles(path);
            foreach (string file in files)
            {
                Object asset = LoadFile(file, type);
                if (asset != null)
                {
                    assets.Add(asset);
                }
            }
            return assets.ToArray();
        }

        // Unity's built-in assets (e.g. "Arial.ttf") are blank placeholders here.
        public static Object GetBuiltinResource(Type type, string path)
        {
            return CreatePlaceholder(type, Path.GetFileNameWithoutExtension(path));
        }

        // Forgets the loaded assets, so later loads read the files again; objects already handed out stay valid.
        public static AsyncOperation UnloadUnusedAssets()
        {
            s_Loaded.Clear();
            return new AsyncOperation(true);
        }

        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Resources") : root;
            }
        }

        static string[] Segments(string path)
        {
            return (path ?? "").Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        // Folder names match exactly, else ignoring case (Unity's paths are not case-sensitive).
        static string FindChildFolder(string folder, string name)
        {
            string exact = Path.Combine(folder, name);
            if (Directory.Exists(exact))
            {
                return exact;
            }
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string child in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                if (string.Equals(Path.GetFileName(child), name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
            return null;
        }

        static string FindFolder(string path)
        {
            string folder = Root;
            foreach (string segment in Segments(path))
            {
                folder = FindChildFolder(folder, segment);
                if (folder == null)
                {
                    return null;
                }
            }
            return Directory.Exists(folder) ? folder : null;
        }

        // Files whose name without its last extension is the path's last part; exact-case matches first.
        static List<string> FindFiles(string path)
        {
            List<string> found = new List<string>();
            string[] segments = Segments(path);
            if (segments.Length == 0)
            {
                return found;
            }
            string folder = Root;
            for (int i = 0; i < segments.Length - 1 && folder != null; i++)
            {
                folder = FindChildFolder(folder, segments[i]);
            }
            if (folder == null || !Directory.Exists(folder))
            {
                return found;
            }
            string name = segments[segments.Length - 1];
            List<string> other = new List<string>();
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string stem = Path.GetFileNameWithoutExtension(file);
                if (stem == name)
                {
                    found.Add(file);
                }
                else if (string.Equals(stem, name, StringComparison.OrdinalIgnoreCase))
                {
                    other.Add(file);
                }
            }
            found.AddRange(other);
            return found;
        }

        static bool HasExtension(string file, string[] extensions)
        {
            string extension = Path.GetExtension(file);
            return extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }

        // The asset this file gives for the requested type, or null.
        static Object LoadFile(string file, Type type)
        {
            Type assetType = AssetType(file, type);
            if (assetType == null || !type.IsAssignableFrom(assetType))
            {
                return null;
            }
            string key = file + "|" + assetType.FullName;
            Object asset;
            if (s_Loaded.TryGetValue(key, out asset) && asset != null)
            {
                return asset;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            if (assetType == typeof(TextAsset))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = name;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(assetType))
            {
                ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(assetType, true);
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    SerializedData.Populate(instance, document.RootElement, 0);
                }
                instance.name = name;
                asset = instance;
            }
            else
            {
                asset = CreatePlaceholder(assetType, name);
            }
            if (asset != null)
            {
                s_Loaded[key] = asset;
            }
            return asset;
        }

        // What Unity would import the file as, given what the caller asks for.
        static Type AssetType(string file, Type requested)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(requested) && requested != typeof(ScriptableObject) && !requested.IsAbstract)
            {
                return HasExtension(file, s_DataExtensions) ? requested : null;
            }
            if (HasExtension(file, s_TextExtensions))
            {
                return typeof(TextAsset);
            }
            if (HasExtension(file, s_ImageExtensions))
            {
                return requested == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D);
            }
            if (HasExtension(file, s_AudioExtensions))
            {
                return typeof(AudioClip);
            }
            if (HasExtension(file, s_FontExtensions))
            {
                return typeof(Font);
            }
            if (HasExtension(file, new[] { ".mat" }))
            {
                return typeof(Material);
            }
            return null;
        }

        static Object CreatePlaceholder(Type type, string name)
        {
            Object asset;
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                asset = new Texture2D();
            }
            else if (type == typeof(Sprite))
            {
                asset = new Sprite();
            }
            else if (type == typeof(AudioClip))
            {
                asset = new AudioClip();
            }
            else if (type == typeof(Font))
            {
                asset = new Font();
            }
            else if (type == typeof(Material))
            {
                asset = new Material();
            }
            else if (type == typeof(TextAsset))
            {
                asset = new TextAsset();
            }
            else
            {
                return null;
            }
            asset.name = name;
            return asset;
        }
    }

    // Unity's serialization rules for filling an object from JSON: the fields are the public and [SerializeField]
    // instance fields (not [NonSerialized], const or readonly) of serializable types; nested [Serializable]
    // classes and structs, arrays and List<T>, enums (number or name), strings, numbers, bools, engine structs
    // such as Vector3 and Color ({"x":..}), and asset references (a Resources path string). A field missing from
    // the data keeps its value, but arrays, lists, strings and serializable classes are never left null.
    internal static class SerializedData
    {
        const int MaxDepth = 10;

        static bool IsEngineObject(Type type)
        {
            return typeof(Object).IsAssignableFrom(type);
        }

        static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsEngineStruct(Type type)
        {
            return type.IsValueType && !type.IsEnum && !type.IsPrimitive && type.Assembly == typeof(Object).Assembly;
        }

        static bool IsSerializableClass(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsArray || IsEngineObject(type) || IsEngineStruct(type))
            {
                return false;
            }
            if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSerializableType(Type type, bool asElement)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || IsEngineObject(type) || IsEngineStruct(type))
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type.IsArray || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                return !asElement && (!type.IsArray || type.GetArrayRank() == 1) && IsSerializableType(element, true);
            }
            return IsSerializableClass(type);
        }

        // Serialized fields, base class first; the engine's own base classes (Object, ScriptableObject,
        // MonoBehaviour...) contribute none.
        internal static List<FieldInfo> Fields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && !(IsEngineObject(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] is what Unity honours too
                    if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
                    {
                        continue;
                    }
#pragma warning restore SYSLIB0050
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (IsSerializableType(field.FieldType, false))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        // Sets the serialized fields of target from data (null: none given), then makes sure none is left null.
        internal static void Populate(object target, JsonElement? data, int depth)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                object current = field.GetValue(target);
                JsonElement value;
                if (data.HasValue && data.Value.ValueKind == JsonValueKind.Object && data.Value.TryGetProperty(field.Name, out value))
                {
                    field.SetValue(target, Read(field.FieldType, value, current, depth));
                }
                else if (current == null)
                {
                    field.SetValue(target, Empty(field.FieldType, depth));
                }
                else if (IsSerializableClass(field.FieldType) && depth < MaxDepth)
                {
                    Populate(current, null, depth + 1);
                    if (field.FieldType.IsValueType)
                    {
                        field.SetValue(target, current);
                    }
                }
            }
        }

        static object NewInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // The value Unity gives a field with no data: "" for a string, an empty array or list, a new instance of
        // a serializable class (down to the depth limit); null for an asset reference.
        static object Empty(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (IsList(type))
            {
                return Activator.CreateInstance(type);
            }
            if (IsSerializableClass(type) && depth < MaxDepth)
            {
                object instance = NewInstance(type);
                Populate(instance, null, depth + 1);
                return instance;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        static object Read(Type type, JsonElement value, object current, int depth)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? (current ?? Activator.CreateInstance(type)) : Empty(type, depth);
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type == typeof(bool))
            {
                switch (value.ValueKind)
                {
                    case JsonValueKind.True: return true;
                    case JsonValueKind.False: return false;
                    case JsonValueKind.Number: return value.GetDouble() != 0;
                    default:
                        string text = value.GetString();
                        return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                }
            }
            if (type.IsEnum)
            {
                if (value.ValueKind == JsonValueKind.Number)
                {
                    return Enum.ToObject(type, value.GetInt64());
                }
                return Enum.Parse(type, value.GetString(), true);
            }
            if (type == typeof(char))
            {
                string text = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
                return text.Length > 0 ? text[0] : '\0';
            }
            if (type.IsPrimitive)
            {
                if (value.ValueKind == JsonValueKind.String)
                {
                    return Convert.ChangeType(value.GetString(), type, CultureInfo.InvariantCulture);
                }
                if (type == typeof(float) || type == typeof(double))
                {
                    return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
                }
                long integer;
                if (type == typeof(ulong) && value.TryGetUInt64(out ulong unsigned))
                {
                    return unsigned;
                }
                if (value.TryGetInt64(out integer))
                {
                    return Convert.ChangeType(integer, type, CultureInfo.InvariantCulture);
                }
                return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (IsEngineObject(type))
            {
                return value.ValueKind == JsonValueKind.String ? Resources.Load(value.GetString(), type) : null;
            }
            if (type.IsArray || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (value.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in value.EnumerateArray())
                    {
                        items.Add(Read(element, item, null, depth + 1));
                    }
                }
                if (!type.IsArray)
                {
                    return items;
                }
                Array array = Array.CreateInstance(element, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            if (IsEngineStruct(type))
            {
                return ReadEngineStruct(type, value, current);
            }
            if (IsSerializableClass(type))
            {
                object instance = current ?? NewInstance(type);
                Populate(instance, value, depth + 1);
                return instance;
            }
            return current;
        }

        // Engine structs (Vector2/3/4, Quaternion, Color, Rect...) by their public fields or settable properties.
        static object ReadEngineStruct(Type type, JsonElement value, object current)
        {
            object boxed = current ?? Activator.CreateInstance(type);
            if (value.ValueKind != JsonValueKind.Object)
            {
                return boxed;
            }
            foreach (JsonProperty property in value.EnumerateObject())
            {
                FieldInfo field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(boxed, Read(field.FieldType, property.Value, field.GetValue(boxed), 0));
                    continue;
                }
                PropertyInfo setter = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (setter != null && setter.CanWrite && setter.GetIndexParameters().Length == 0)
                {
                    setter.SetValue(boxed, Read(setter.PropertyType, property.Value, setter.GetValue(boxed), 0));
                }
            }
            return boxed;
        }
    }
}
