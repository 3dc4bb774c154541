// Stand-in for the Facebook service behind the Facebook SDK: the store of the social graph, a JSON file named by the
// setting FB_SOCIAL_GRAPH. It is read for every call and written back after every change, so that two users of the
// same file, one after the other (or two processes), see each other's requests. Format:
// {
//   "app_id": "<app id>", "app_name": "<app name>",
//   "users": [ {"id": "100", "name": "Ann Lee", "installed": true, "friends": ["101", ...],
//               "access_token": "<written by Login>", "permissions": "<granted, written by Login>"}, ... ],
//   "apprequests": [ {"id": "<request>_<recipient>", "application": {"id", "name"}, "from": {"id", "name"},
//                     "to": {"id", "name"}, "message", "data", "created_time"}, ... ],
//   "app_link_hosts": [ {"id", "name", "ios", "iphone", "ipad", "android", "windows_phone", "web"}, ... ],
//   "og_actions": [ {"id", "from": {"id", "name"}, "action": "<namespace:action>", "fields": {...}, "created_time"} ]
// }
// Friendship is taken both ways (a user listed in the other's "friends" is a friend). Only "users" must be given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Facebook
{
	internal class SocialGraph
	{
		public const string PathSetting = "FB_SOCIAL_GRAPH";

		static readonly Random ms_Random = new Random();

		static readonly JsonSerializerOptions ms_WriteOptions = new JsonSerializerOptions
		{
			WriteIndented = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		static readonly JsonSerializerOptions ms_TextOptions = new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		readonly string m_Path;
		public readonly JsonObject Root;

		SocialGraph(string path, JsonObject root)
		{
			m_Path = path;
			Root = root;
		}

		/// <summary>The store as it is in the file now; null when the setting is unset or the file is missing.</summary>
		public static SocialGraph Load()
		{
			string path = System.Environment.GetEnvironmentVariable(PathSetting);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return null;
			}
			JsonNode node = JsonNode.Parse(File.ReadAllText(path), null,
				new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			JsonObject root = node as JsonObject;
			if (root == null)
			{
				throw new InvalidDataException("Facebook social graph " + path + ": the top level is not a JSON object");
			}
			return new SocialGraph(path, root);
		}

		public void Save()
		{
			File.WriteAllText(m_Path, Root.ToJsonString(ms_WriteOptions));
		}

		public static string ToText(JsonNode node)
		{
			return node.ToJsonString(ms_TextOptions);
		}

		public static string NewId()
		{
			lock (ms_Random)
			{
				return ms_Random.NextInt64(100000000000000L, 999999999999999L).ToString();
			}
		}

		public static string Now()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss") + "+0000";
		}

		public string AppId
		{
			get { return Str(Root, "app_id"); }
		}

		public string AppName
		{
			get { return Str(Root, "app_name"); }
		}

		public JsonArray List(string name)
		{
			JsonArray list = Root[name] as JsonArray;
			if (list == null)
			{
				list = new JsonArray();
				Root[name] = list;
			}
			return list;
		}

		public JsonObject FindUser(string id)
		{
			if (id == null)
			{
				return null;
			}
			foreach (JsonNode user in List("users"))
			{
				if (user is JsonObject && Str(user, "id") == id)
				{
					return (JsonObject)user;
				}
			}
			return null;
		}

		/// <summary>The user's friends: those the user lists, then those who list the user.</summary>
		public List<JsonObject> FriendsOf(JsonObject user)
		{
			string id = Str(user, "id");
			List<JsonObject> friends = new List<JsonObject>();
			JsonArray listed = user["friends"] as JsonArray;
			if (listed != null)
			{
				foreach (JsonNode friend_id in listed)
				{
					JsonObject friend = friend_id == null ? null : FindUser(friend_id.ToString());
					if (friend != null && !friends.Contains(friend))
					{
						friends.Add(friend);
					}
				}
			}
			foreach (JsonNode other in List("users"))
			{
				JsonArray other_friends = other == null ? null : other["friends"] as JsonArray;
				if (other_friends == null || friends.Contains((JsonObject)other))
				{
					continue;
				}
				foreach (JsonNode friend_id in other_friends)
				{
					if (friend_id != null && friend_id.ToString() == id)
					{
						friends.Add((JsonObject)other);
						break;
					}
				}
			}
			return friends;
		}

		public static bool Installed(JsonObject user)
		{
			JsonNode installed = user["installed"];
			return installed != null && installed.GetValueKind() == JsonValueKind.True;
		}

		/// <summary>{"id", "name"} of a user, as Graph gives it for "from" and "to".</summary>
		public static JsonObject Reference(JsonObject user)
		{
			return new JsonObject { ["id"] = Str(user, "id"), ["name"] = Str(user, "name") };
		}

		public static string Str(JsonNode node, string key)
		{
			JsonObject obj = node as JsonObject;
			JsonNode value = obj == null ? null : obj[key];
			return value == null ? null : value.ToString();
		}
	}
}
