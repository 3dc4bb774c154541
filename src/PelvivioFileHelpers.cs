/*
 * Saves and loads JSON lists and dictionaries under Application.persistentDataPath, either as
 * plain text or as a BinaryFormatter-serialized string written through a DES CryptoStream.
 * GenerateKey derives the DES key and IV once, lazily, and every encrypting or decrypting call
 * shares them. Because of this, a file reads back only with the same encrypt flag it was written
 * with. When the file is absent, loading falls back to a Resources TextAsset of the same name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using System.Collections.Generic;
using System.IO;

using Pelvivio;
using Pelvivio.JSON;

using UnityEngine;

public class PelvivioFileHelpers
{
	private static byte[] ms_Key;
	private static byte[] ms_IV;
	/// <summary>
	/// GenerateKey sets ms_DES, ms_Key and ms_IV together, and a null ms_Key means they have not
	/// been made yet.
	/// </summary>
	private static DES ms_DES = null;

	/// <summary>
	/// Refuses every type it is asked to bind by throwing SerializationException, so loading fails
	/// whenever the formatter needs to bind a type.
	/// </summary>
	private sealed class StringOnlyBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			throw new SerializationException("Unexpected type in data file: " + typeName);
		}
	}

	private static void GenerateKey()
	{
		if (ms_Key == null)
		{
			ms_DES = DES.Create();
			// The derive-bytes object returns successive bytes of one output stream, so the key is
			// taken first and the IV next. Swapping the two calls would change both values and
			// leave existing files unreadable.
			Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes("PASSWORD_PLACEHOLDER", Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"), 17);

			ms_Key = hash.GetBytes(ms_DES.KeySize / 8);
			ms_IV = hash.GetBytes(ms_DES.BlockSize / 8);
		}
	}

	/// <summary>
	/// Names that are not full paths are resolved against persistentDataPath.
	/// </summary>
	public static void Kill(string file_name, bool full_path_specified = false)
	{
        File.Delete(full_path_specified ? file_name : Application.persistentDataPath + "/" + file_name);
    }

    /// <summary>
    /// Reads the whole existing list, appends the dictionary and rewrites the file, so the existing
    /// file must use the same encrypt setting.
    /// </summary>
    public static void AppendDictionaryToDisk(string file_name, Dictionary<string, object> dictionary, bool encrypt = true)
    {
		List<object> list;
		if (IsExisting(file_name))
		{
            list = LoadListFromDisk(file_name, encrypt);
		}
		else
		{
			list = new List<object>();
		}

        list.Add(dictionary);

		string json = Json.Serialize(list);

        ICryptoTransform encryptor = null;
		if (encrypt)
		{
			GenerateKey();
			encryptor = ms_DES.CreateEncryptor(ms_Key, ms_IV);
		}

		// FileMode.Create truncates any existing file before the new list is written.
		Stream stream = File.Open(Application.persistentDataPath + "/" + file_name, FileMode.Create);

		if (encrypt)
		{
			BinaryFormatter bformatter = new BinaryFormatter();
			// Reassigning stream to the CryptoStream makes the final Close flush the last padded
			// block through to the file.
			stream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
			bformatter.Serialize(stream, json);
		}
		else
		{
			StreamWriter writer = new StreamWriter(stream);
			writer.Write(json);
			writer.Close();
		}

		stream.Close();
    }

	public static bool IsExisting(string file_name, bool full_path_specified = false)
	{
		string data_path = full_path_specified ? file_name : Application.persistentDataPath + "/" + file_name;
		return File.Exists(data_path);
	}

	public static void SaveListToDisk(string file_name, List<object> list, bool encrypt = true)
	{
		string json = Json.Serialize(list);
		SaveJSONStringToDisk(file_name, json, encrypt);
	}

	public static List<object> LoadListFromDisk(string file_name, bool encrypt = true, bool full_path_specified = false)
	{
		string json = LoadJSONStringFromDisk(file_name, encrypt, full_path_specified);
		// The cast throws if the file's top-level JSON is not a list.
		List<object> list = (List<object>)Json.Deserialize(json);
		return list;
	}

	public static void SaveJSONStringToDisk(string file_name, string json, bool encrypt = true, bool full_path_specified = false)
    {
		if (encrypt)
		{
			GenerateKey();
		}

		string data_path = full_path_specified ? file_name : Application.persistentDataPath + "/" + file_name;

		UnityEngine.Debug.Log(string.Format("Writing file [{0}]", data_path));

        if (encrypt)
		{
			ICryptoTransform encryptor = ms_DES.CreateEncryptor(ms_Key, ms_IV);

	        //   Now create our stream
	        BinaryFormatter formatter = new BinaryFormatter();
			FileStream fileStream = File.Create(data_path);

	        //   Finally, encrypt the file using our DES encryptor
	        CryptoStream stream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write);

			formatter.Serialize(stream, json);
			// Closing the CryptoStream writes the final block and closes the file stream beneath
			// it.
			stream.Close();
        }
		else
		{
			FileStream fileStream = File.Create(data_path);
			StreamWriter writer = new StreamWriter(fileStream);
			writer.Write(json);
			writer.Close();
		}
    }

	public static void SaveDictionaryToDisk(string file_name, Dictionary<string, object> dictionary, bool encrypt = true, bool full_path_specified = false)
	{
		string json = Json.Serialize(dictionary);
		SaveJSONStringToDisk(file_name, json, encrypt, full_path_specified);
	}

	/// <summary>
	/// Reads the file, or else the same-named Resources asset, and returns its JSON text; in
	/// encrypted mode the bytes must hold a BinaryFormatter string behind the shared DES key.
	/// </summary>
	static string LoadJSONStringFromDisk(string file_name, bool encrypt = true, bool full_path_specified = false)
	{
		ICryptoTransform decryptor = null;
		if (encrypt)
		{
			GenerateKey();

			decryptor = ms_DES.CreateDecryptor(ms_Key, ms_IV);
		}

		string data_path = full_path_specified ? file_name : Application.persistentDataPath + "/" + file_name;
		Stream stream = null;

		string json = null;

		BinaryFormatter bformatter = new BinaryFormatter();
		bformatter.Binder = new StringOnlyBinder();

		if (File.Exists(data_path))
		{
			stream = File.Open(data_path, FileMode.Open, FileAccess.Read);

			if (encrypt)
			{
				stream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read);

				try
				{
					json = (string) bformatter.Deserialize(stream);
				}
				catch (Exception)
				{
					// A file that does not decrypt or deserialize is closed before the error goes on.
					stream.Close();
					throw;
				}
			}
			else
			{
				StreamReader reader = new StreamReader(stream);

				json = reader.ReadToEnd();
			}
		}
		else
		{
			// Resources.Load takes a path relative to a Resources folder without its extension, so
			// file_name is used as that path.
			TextAsset default_asset = Resources.Load<TextAsset>(file_name);
			Pelvivio.Debug.Assert(default_asset != null, "Unable to load a default asset for " + file_name + " put it in a resources folder, with '.bytes' extension"); 

			if (encrypt)
			{
				// The default asset has to be encrypted the same way as saved files when encrypt
				// is true.
				stream = new CryptoStream(new MemoryStream(default_asset.bytes), decryptor, CryptoStreamMode.Read);
				json = (string) bformatter.Deserialize(stream);
			}
			else
			{
				stream = new MemoryStream(default_asset.bytes);
				StreamReader reader = new StreamReader(stream);

				json = reader.ReadToEnd();
			}

			Pelvivio.Debug.Assert(json != null, "Unable to load json from " + file_name);
		}

		Pelvivio.Debug.Assert(json != null, "Unable to load json from " + file_name);
		// Closes whichever stream was opened last (file, crypto or memory stream), which also
		// releases the file handle.
		stream.Close();
		return json;
	}

	public static Dictionary<string, object> LoadDictionaryFromDisk(string file_name, bool encrypt = true, bool full_path_specified = false)
	{
		string json = LoadJSONStringFromDisk(file_name, encrypt, full_path_specified);
		// The cast throws if the top-level JSON is not an object.
		Dictionary<string,object> dictionary = (Dictionary<string, object>)Json.Deserialize(json);
		return dictionary;
	}

}
