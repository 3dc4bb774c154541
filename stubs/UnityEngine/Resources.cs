// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset, ScriptableObject): assets are files under the
// Resources root (UNITY_RESOURCES_PATH, default <app folder>/Resources), found by their path without the last
// extension as in Unity ("config.dat" finds "config.dat.bytes"). A text file (.txt .bytes .json .xml) is a
// TextAsset; a ScriptableObject subclass is filled from a .json file of its serialized fields by Unity's rules
// (SerializedData below); an image (.png) or sound (.wav), like a built-in font, gives a blank placeholder named
// after it; prefabs and scenes are not part of this build, so a GameObject load gives null (unless a test or
// driver has handed one in with SetPrefab), as does a missing asset or one of another type.
using System;
using System.Collections.Generic;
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

        // The serialized fields start as Unity leaves them: arrays, strings and serializable classes never null.
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedData.Populate(instance, null);
            return instance;
        }
    }

    public static class Resources
    {
        static readonly string[] ms_TextExtensions = { ".txt", ".bytes", ".json", ".xml" };

        // One object per file and type, as Unity hands out the same asset on every load.
        static readonly Dictionary<string, Object> ms_Loaded = new Dictionary<string, Object>();

        // Not in Unity: prefabs are not written in this build, so a test or driver that needs one hands in the
        // GameObject that stands for it; Load then gives that object for the path while it lives (null takes it
        // away again).
        static readonly Dictionary<string, GameObject> ms_Prefabs = new Dictionary<string, GameObject>();

        public static void SetPrefab(string path, GameObject prefab)
        {
            if (prefab == null)
            {
                ms_Prefabs.Remove(path);
            }
            else
            {
                ms_Prefabs[path] = prefab;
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
            if (path != null && ms_Prefabs.TryGetValue(path, out prefab) && prefab != null && type.IsAssignableFrom(typeof(GameObject)))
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
            ms_Loaded.Clear();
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
            if (ms_Loaded.TryGetValue(key, out asset) && asset != null)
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
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(file)))
                {
                    SerializedData.Populate(instance, document.RootElement);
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
                ms_Loaded[key] = asset;
            }
            return asset;
        }

        // What Unity would import the file as, given what the caller asks for.
        static Type AssetType(string file, Type requested)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(requested) && requested != typeof(ScriptableObject) && !requested.IsAbstract)
            {
                return HasExtension(file, new[] { ".json" }) ? requested : null;
            }
            if (HasExtension(file, ms_TextExtensions))
            {
                return typeof(TextAsset);
            }
            if (HasExtension(file, new[] { ".png" }))
            {
                return requested == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D);
            }
            if (HasExtension(file, new[] { ".wav" }))
            {
                return typeof(AudioClip);
            }
            return null;
        }

        static Object CreatePlaceholder(Type type, string name)
        {
            Object asset;
            if (type == typeof(Texture2D))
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
            else
            {
                return null;
            }
            asset.name = name;
            return asset;
        }
    }

    // Unity's serialization rules for filling an object from JSON, as far as the loaded assets need them: the
    // fields are the public and [SerializeField] instance fields; an int or a string is read as such, an array
    // item by item, a nested [Serializable] class field by field. A field missing from the data keeps its value,
    // but arrays, strings and serializable classes are never left null.
    internal static class SerializedData
    {
        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                {
                    fields.Add(field);
                }
            }
            return fields;
        }

        // Sets the serialized fields of target from data (null: none given), then makes sure none is left null.
        internal static void Populate(object target, JsonElement? data)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                JsonElement value;
                if (data.HasValue && data.Value.TryGetProperty(field.Name, out value))
                {
                    field.SetValue(target, Read(field.FieldType, value));
                }
                else if (field.GetValue(target) == null)
                {
                    field.SetValue(target, Empty(field.FieldType));
                }
            }
        }

        static object NewInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // The value Unity gives a field with no data: "" for a string, an empty array, a new instance of a
        // serializable class.
        static object Empty(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                object instance = NewInstance(type);
                Populate(instance, null);
                return instance;
            }
            return null;
        }

        static object Read(Type type, JsonElement value)
        {
            if (type == typeof(string))
            {
                return value.GetString();
            }
            if (type == typeof(int))
            {
                return value.GetInt32();
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, value.GetArrayLength());
                int index = 0;
                foreach (JsonElement item in value.EnumerateArray())
                {
                    array.SetValue(Read(element, item), index++);
                }
                return array;
            }
            object instance = NewInstance(type);
            Populate(instance, value);
            return instance;
        }
    }
}
