/*
 * Turns a list of user model actions plus game, network and social id into a short, URL-friendly
 * token for a Facebook app request's data field, and turns such a token back into the social id
 * and actions. Encoding serialises the actions to JSON, nests that JSON text inside an outer JSON
 * object, gzip-compresses it, encrypts it with DES in ECB mode, Base64-encodes it and swaps '+'
 * and '/' for '-' and '_'. Decoding undoes the same steps in reverse order. Both directions build
 * their own DES object from the same hard-coded key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using Pelvivio;
using Pelvivio.JSON;

public class RequestPayload
{
	#region DES/gzip helper functions

	private static void CopyTo(Stream src, Stream dest)
	{
		// Reads in 256-byte chunks. A Read that returns 0 marks the end of the stream, and only
		// count bytes are written because the last chunk is usually partial.
		byte[] bytes = new byte[256];
		int count;

		while ((count = src.Read(bytes, 0, bytes.Length)) != 0)
		{
			dest.Write(bytes, 0, count);
		}
	}

	public static void Test()
	{
		string testString = "{\'game\':\'REDBALL\',\'network\':\'FACEBOOK\',\'social_id\':\'123456789\',\'actions\':\'[{\"action\":\"provideGateKey\",\"args\":{\"gate_id\":0,\"key\":\"100000000000001\",\"last_action_time\":\"2014-12-17T10:19:46\"}}]\'}";

		string compressed_encoded_string = EncryptActionString(testString);
		Pelvivio.Debug.Assert(!compressed_encoded_string.Equals(testString));

		string decoded_decompressed_string = DecryptActionString(compressed_encoded_string);
		Pelvivio.Debug.Assert(decoded_decompressed_string.Equals(testString));

		Pelvivio.Debug.Assert(compressed_encoded_string.Length < 256);
	}

	private static string Decompress(byte[] text)
	{
		using (MemoryStream ms = new MemoryStream(text))
		{
			using (MemoryStream outStr = new MemoryStream())
			{
				using (GZipInputStream zipStream = new GZipInputStream(ms))
				{
					CopyTo(zipStream, outStr);
				}

				return Encoding.UTF8.GetString(outStr.ToArray());
			}
		}
	}

	private static byte[] Compress(string text)
	{
		byte[] output = Encoding.UTF8.GetBytes(text);
		using (MemoryStream outStr = new MemoryStream())
		{
			// The gzip stream must be disposed before ToArray so that its final compressed block
			// and trailer reach outStr.
			using (GZipOutputStream zipStream = new GZipOutputStream(outStr))
			{
				zipStream.Write(output, 0, output.Length);
			}

			return outStr.ToArray();
		}

	}
	#endregion

	/// <summary>
	/// Encrypts the json string and returns in the format for facebook requests.
	/// </summary>
	public static string EncodeActionsPayload(string game, string network, string action_recipient_social_id, List<UserModelAction> actions)
	{
		// Replicate the server-side model action class structure so the 'last_action_time' field can be deliberately excluded on that translation.
		List<Dictionary<string, object>> serialisedModelActions = new List<Dictionary<string, object>>();

		foreach (UserModelAction action in actions)
		{
			Dictionary<string, object> serialisedAction = action.Serialise();
			// The cast requires Serialise to put a dictionary under "args". Remove just returns
			// false when the key is absent.
			Dictionary<string, object> action_args = (Dictionary<string, object>)serialisedAction["args"];
			action_args.Remove("last_action_time");
			serialisedModelActions.Add(serialisedAction);
		}

		string actionsJSON = Json.Serialize(serialisedModelActions);

		Dictionary<string, object> encoded_object = new Dictionary<string, object>
		{
			{ "game", game },
			{ "network", network},
			{ "social_id", action_recipient_social_id },
			{ "actions", actionsJSON } // This is stringified json which must be decoded once more by the server from it's JSON string representation.
		};

		string encoded_object_string = Json.Serialize(encoded_object);

		string encoded_string = EncryptActionString(encoded_object_string);

		// Worked limit: 255 characters allow at most 252 Base64 characters, which is 189 bytes.
		// With the default PKCS7 padding, DES output comes in 8-byte blocks with at least one pad
		// byte, so the gzip data may be at most 183 bytes. For example, 184 encrypted bytes give
		// 248 characters, while 192 bytes give 256.
		Pelvivio.Debug.Assert(encoded_string.Length <= 255, "Maximum length of string is exceeded for facebook data (limit is 255): " + encoded_string.Length);

		return encoded_string;
	}

	/// <summary>
	/// Decompresses and decodes the request format from the RequestPayload.
	/// </summary>
	public static void DecodeActionsPayload(string payload, out string action_recipient_social_id, out List<UserModelAction> actions)
	{
		string decoded_json_string = DecryptActionString(payload);

		Dictionary<string, object> decoded_object = (Dictionary<string, object>)Json.Deserialize(decoded_json_string);

		// Only social_id and actions are read back, and game and network are ignored here. A
		// missing key throws from the dictionary indexer.
		action_recipient_social_id = decoded_object["social_id"] as string;

		string actionsJSON = decoded_object["actions"] as string;
		// The actions value is JSON text inside JSON, so it is parsed a second time to get the
		// action list.
		List<object> actionsList = (List<object>)Json.Deserialize(actionsJSON);

		actions = UserModelAction.ConstructActionList(actionsList);
	}

	private static DES CreateDESCrypto()
	{
		DES des = DES.Create();
		// ECB encrypts each 8-byte block on its own with no IV, so an encryptor and a decryptor
		// made from separate DES objects agree given only the key.
		des.Mode = CipherMode.ECB;

		string key = "CHANGEME";
		byte[] byte_key = Encoding.UTF8.GetBytes(key);

		des.Key = byte_key;

		return des;
	}

	private static string DecryptActionString(string packed_json)
	{
		// RFC 4648 specifies normal escaping with substitutions.
		string demangled_packed_json = packed_json.Replace('-', '+');
		demangled_packed_json = demangled_packed_json.Replace('_', '/');

		byte[] bytes = System.Convert.FromBase64String(demangled_packed_json);

		DES des = CreateDESCrypto();

		ICryptoTransform desDecoder = des.CreateDecryptor();
		using (MemoryStream inStr = new MemoryStream(bytes))
		{
			using (MemoryStream outStr = new MemoryStream())
			{
				using (CryptoStream cryptStream = new CryptoStream(inStr, desDecoder, CryptoStreamMode.Read))
				{
					CopyTo(cryptStream, outStr);
				}

				return Decompress(outStr.ToArray());
			}
		}
	}

	private static string EncryptActionString(string json_to_pack)
	{
		byte[] compressed_json_payload = Compress(json_to_pack);

		DES des = CreateDESCrypto();

		ICryptoTransform desEncoder = des.CreateEncryptor();
		using (MemoryStream encryptedStream = new MemoryStream())
		{
			using (CryptoStream cryptStream = new CryptoStream(encryptedStream, desEncoder, CryptoStreamMode.Write))
			{
				cryptStream.Write(compressed_json_payload, 0, compressed_json_payload.Length);
			}

			// Read only after the CryptoStream is disposed, which writes the last padded block.
			// For example, 100 compressed bytes become 104 encrypted bytes and then 140 Base64
			// characters.
			byte[] encryptedBytes = encryptedStream.ToArray();

			string base64_encoded_string = System.Convert.ToBase64String(encryptedBytes);

			// RFC 4648 specifies normal escaping with substitutions.
			string mangled_encoded_string = base64_encoded_string.Replace('+', '-');
			return mangled_encoded_string.Replace('/', '_');
		}
	}
}
