// Stand-in for the Facebook SDK for Unity (6.x API shape): FB, the sign-in and social calls, answered from the social
// graph file that the setting FB_SOCIAL_GRAPH names (see SocialGraph.cs); Login signs in the user that the setting
// FB_USER names, and Init takes back that user's sign-in kept in the file. No network. Callbacks run at once, inside
// the call.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using Facebook;

/// <summary>
/// Answers the SDK's calls from the local social graph file and keeps the signed-in user in static
/// fields; unlike the real SDK, no Facebook dialog is ever shown, so Login and AppRequest complete
/// without any choice by the player.
/// </summary>
public static class FB
{
	public const string UserSetting = "FB_USER";

	static bool ms_IsInitialized;
	static string ms_UserId = string.Empty;
	static string ms_AccessToken = string.Empty;
	static List<string> ms_Permissions = new List<string>();

	public static string AppId
	{
		get
		{
			SocialGraph graph = SocialGraph.Load();
			return graph == null ? string.Empty : (graph.AppId ?? string.Empty);
		}
	}

	public static string UserId
	{
		get { return ms_UserId; }
	}

	public static string AccessToken
	{
		get { return ms_AccessToken; }
	}

	public static bool IsInitialized
	{
		get { return ms_IsInitialized; }
	}

	public static bool IsLoggedIn
	{
		get { return ms_AccessToken.Length > 0; }
	}

	/// <summary>For tests: back to the state before Init (not initialised, nobody signed in).</summary>
	public static void ResetForTest()
	{
		ms_IsInitialized = false;
		ms_UserId = string.Empty;
		ms_AccessToken = string.Empty;
		ms_Permissions = new List<string>();
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		// No dialog ever covers the game, so onHideUnity is never called.
		ms_IsInitialized = true;
		// The sign-in that Login kept in the social graph holds at later starts, as the SDK's does.
		SocialGraph graph = SocialGraph.Load();
		JsonObject user = graph == null ? null : graph.FindUser(System.Environment.GetEnvironmentVariable(UserSetting));
		if (user != null && SocialGraph.Str(user, "access_token") != null)
		{
			ms_UserId = SocialGraph.Str(user, "id");
			ms_AccessToken = SocialGraph.Str(user, "access_token");
			SetPermissions(SocialGraph.Str(user, "permissions"));
		}
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// Signs in the user that FB_USER names (the user then counts as playing the game) with the permissions asked
	/// for, and answers as the SDK's login does.
	/// </summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		if (!ms_IsInitialized)
		{
			Answer(callback, Failure("FB.Login() called before FB.Init()"));
			return;
		}
		SocialGraph graph = SocialGraph.Load();
		string user_id = System.Environment.GetEnvironmentVariable(UserSetting);
		JsonObject user = graph == null ? null : graph.FindUser(user_id);
		if (user == null)
		{
			UnityEngine.Debug.LogWarning("Facebook stand-in: no user to sign in (" + UserSetting + " = " + user_id + ", "
				+ SocialGraph.PathSetting + " = " + System.Environment.GetEnvironmentVariable(SocialGraph.PathSetting) + ")");
			Answer(callback, new FBResult("{\"is_logged_in\":false,\"user_id\":\"\",\"access_token\":\"\",\"cancelled\":true}",
				"login failed: unknown user"));
			return;
		}

		ms_UserId = user_id;
		ms_AccessToken = "FBTOKEN." + user_id + "." + SocialGraph.NewId();
		// Every permission in scope is granted here, whereas with the real SDK the player can
		// decline some of them.
		SetPermissions(scope);
		user["installed"] = true;
		user["access_token"] = ms_AccessToken;
		user["permissions"] = string.Join(",", ms_Permissions);
		graph.Save();

		long expires = DateTimeOffset.UtcNow.AddDays(60).ToUnixTimeSeconds();
		JsonObject answer = new JsonObject
		{
			["is_logged_in"] = true,
			["user_id"] = ms_UserId,
			["access_token"] = ms_AccessToken,
			["access_token_expires"] = expires
		};
		Answer(callback, new FBResult(SocialGraph.ToText(answer)));
	}

	static void SetPermissions(string scope)
	{
		ms_Permissions = new List<string>();
		foreach (string permission in (scope ?? string.Empty).Split(','))
		{
			if (permission.Trim().Length > 0 && !ms_Permissions.Contains(permission.Trim()))
			{
				ms_Permissions.Add(permission.Trim());
			}
		}
	}

	/// <summary>
	/// Answers the Graph paths the game asks: GET /me (or /{user-id}) with fields, /{id}/picture, /me/apprequests,
	/// /me/permissions, /app/app_link_hosts; POST /me/{namespace}:{action}, /{app-link-host-id}; DELETE {request-id}. Anything else is
	/// answered with an error.
	/// </summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, WWWForm formData = null)
	{
		FBResult result;
		try
		{
			result = Query(query ?? string.Empty, method, formData);
		}
		catch (Exception e)
		{
			result = Failure(e.Message);
		}
		Answer(callback, result);
	}

	/// <summary>
	/// Stores one request per recipient (to, or else every friend not in excludeIds, at most maxRecipients when that is
	/// positive) and answers {"request": id, "to": [...]}.
	/// </summary>
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		SocialGraph graph;
		JsonObject me;
		FBResult failure = SignedIn(out graph, out me);
		if (failure != null)
		{
			Answer(callback, failure);
			return;
		}

		List<JsonObject> recipients = new List<JsonObject>();
		if (to != null && to.Length > 0)
		{
			foreach (string id in to)
			{
				JsonObject user = graph.FindUser(id);
				if (user == null)
				{
					Answer(callback, Failure("(#100) Unknown recipient: " + id));
					return;
				}
				if (!recipients.Contains(user))
				{
					recipients.Add(user);
				}
			}
		}
		else
		{
			// With no recipients given, the request goes straight to every friend not excluded;
			// the real SDK opens a dialog instead, where the player picks the friends.
			List<string> excluded = new List<string>(excludeIds ?? new string[0]);
			foreach (JsonObject friend in graph.FriendsOf(me))
			{
				if (!excluded.Contains(SocialGraph.Str(friend, "id")))
				{
					recipients.Add(friend);
				}
			}
		}
		if (maxRecipients.HasValue && maxRecipients.Value > 0 && recipients.Count > maxRecipients.Value)
		{
			recipients.RemoveRange(maxRecipients.Value, recipients.Count - maxRecipients.Value);
		}
		if (recipients.Count == 0)
		{
			Answer(callback, new FBResult("{\"cancelled\":true}"));
			return;
		}

		string request_id = SocialGraph.NewId();
		JsonArray recipient_ids = new JsonArray();
		JsonArray requests = graph.List("apprequests");
		foreach (JsonObject recipient in recipients)
		{
			string recipient_id = SocialGraph.Str(recipient, "id");
			recipient_ids.Add(recipient_id);
			requests.Add(new JsonObject
			{
				["id"] = request_id + "_" + recipient_id,
				["application"] = new JsonObject { ["id"] = graph.AppId ?? string.Empty, ["name"] = graph.AppName ?? string.Empty },
				["from"] = SocialGraph.Reference(me),
				["to"] = SocialGraph.Reference(recipient),
				["message"] = message ?? string.Empty,
				["data"] = data ?? string.Empty,
				["created_time"] = SocialGraph.Now()
			});
		}
		graph.Save();
		UnityEngine.Debug.Log("Facebook stand-in: request " + request_id + " (" + title + ") from " + ms_UserId + " to " + recipient_ids.ToJsonString());

		Answer(callback, new FBResult(SocialGraph.ToText(new JsonObject { ["request"] = request_id, ["to"] = recipient_ids })));
	}

	/// <summary>The game was not started from a link: an empty answer.</summary>
	public static void GetDeepLink(FacebookDelegate callback)
	{
		Answer(callback, new FBResult(string.Empty));
	}

	#region Graph paths

	static FBResult Query(string query, HttpMethod method, WWWForm formData)
	{
		SocialGraph graph;
		JsonObject me;
		FBResult failure = SignedIn(out graph, out me);
		if (failure != null)
		{
			return failure;
		}

		string path = query;
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		int question = query.IndexOf('?');
		if (question >= 0)
		{
			path = query.Substring(0, question);
			ParseParameters(query.Substring(question + 1), parameters);
		}
		string[] parts = path.Trim('/').Split('/');

		if (method == HttpMethod.GET && parts.Length == 1 && parts[0].Length > 0)
		{
			JsonObject user = parts[0] == "me" ? me : graph.FindUser(parts[0]);
			if (user != null)
			{
				string fields;
				parameters.TryGetValue("fields", out fields);
				return new FBResult(SocialGraph.ToText(UserFields(graph, user, fields ?? "id,name")));
			}
		}
		if (method == HttpMethod.GET && parts.Length == 2 && parts[1] == "picture")
		{
			JsonObject user = parts[0] == "me" ? me : graph.FindUser(parts[0]);
			if (user != null)
			{
				// The texture is blank, sized as asked or 50 pixels a side, whereas Graph returns
				// the user's profile picture.
				return new FBResult(string.Empty, null, new Texture2D(Size(parameters, "width"), Size(parameters, "height")));
			}
		}
		if (method == HttpMethod.GET && path.Trim('/') == "me/apprequests")
		{
			JsonArray mine = new JsonArray();
			foreach (JsonNode request in graph.List("apprequests"))
			{
				if (SocialGraph.Str(request["to"], "id") == ms_UserId)
				{
					mine.Add(request.DeepClone());
				}
			}
			return new FBResult(SocialGraph.ToText(new JsonObject { ["data"] = mine }));
		}
		if (method == HttpMethod.GET && path.Trim('/') == "me/permissions")
		{
			JsonObject granted = new JsonObject { ["installed"] = 1 };
			foreach (string permission in ms_Permissions)
			{
				granted[permission] = 1;
			}
			return new FBResult(SocialGraph.ToText(new JsonObject { ["data"] = new JsonArray(granted) }));
		}
		if (method == HttpMethod.GET && path.Trim('/') == "app/app_link_hosts")
		{
			return new FBResult(SocialGraph.ToText(new JsonObject { ["data"] = graph.List("app_link_hosts").DeepClone() }));
		}
		if (method == HttpMethod.POST && parts.Length == 2 && parts[0] == "me" && parts[1].IndexOf(':') > 0)
		{
			if (!ms_Permissions.Contains("publish_actions"))
			{
				return Failure("(#200) Requires extended permission: publish_actions");
			}
			JsonObject fields = new JsonObject();
			foreach (KeyValuePair<string, string> field in FormFields(formData))
			{
				fields[field.Key] = field.Value;
			}
			string action_id = SocialGraph.NewId();
			graph.List("og_actions").Add(new JsonObject
			{
				["id"] = action_id,
				["from"] = SocialGraph.Reference(me),
				["action"] = parts[1],
				["fields"] = fields,
				["created_time"] = SocialGraph.Now()
			});
			graph.Save();
			return new FBResult(SocialGraph.ToText(new JsonObject { ["id"] = action_id }));
		}
		if (method == HttpMethod.POST && parts.Length == 1)
		{
			foreach (JsonNode host in graph.List("app_link_hosts"))
			{
				if (SocialGraph.Str(host, "id") == parts[0])
				{
					foreach (KeyValuePair<string, string> field in FormFields(formData))
					{
						if (field.Key != "access_token")
							host[field.Key] = field.Value;
					}
					graph.Save();
					return new FBResult("{\"success\":true}");
				}
			}
		}
		if (method == HttpMethod.DELETE && parts.Length == 1)
		{
			JsonArray requests = graph.List("apprequests");
			for (int i = 0; i < requests.Count; ++i)
			{
				if (SocialGraph.Str(requests[i], "id") == parts[0] && SocialGraph.Str(requests[i]["to"], "id") == ms_UserId)
				{
					requests.RemoveAt(i);
					graph.Save();
					return new FBResult("{\"success\":true}");
				}
			}
		}
		return Failure("(#803) Unsupported " + method + " request: " + query);
	}

	/// <summary>The fields asked for, e.g. "id,name,friends.fields(id,name,installed)".</summary>
	static JsonObject UserFields(SocialGraph graph, JsonObject user, string fields)
	{
		JsonObject answer = new JsonObject();
		foreach (string field in SplitFields(fields))
		{
			string name = field;
			string sub_fields = "id,name";
			int open = field.IndexOf('.');
			if (open > 0)
			{
				name = field.Substring(0, open);
				int start = field.IndexOf('(');
				int end = field.LastIndexOf(')');
				if (start >= 0 && end > start)
				{
					sub_fields = field.Substring(start + 1, end - start - 1);
				}
			}

			if (name == "friends")
			{
				// Without the user_friends permission Graph leaves the friends out.
				if (SocialGraph.Str(user, "id") == ms_UserId && !ms_Permissions.Contains("user_friends"))
				{
					continue;
				}
				JsonArray friends = new JsonArray();
				foreach (JsonObject friend in graph.FriendsOf(user))
				{
					friends.Add(UserFields(graph, friend, sub_fields));
				}
				answer["friends"] = new JsonObject { ["data"] = friends };
			}
			else if (name == "id" || name == "name")
			{
				answer[name] = SocialGraph.Str(user, name);
			}
			else if (name == "installed")
			{
				// As Graph does: present only for users who play the game.
				if (SocialGraph.Installed(user))
				{
					answer[name] = true;
				}
			}
		}
		return answer;
	}

	static List<string> SplitFields(string fields)
	{
		List<string> list = new List<string>();
		int depth = 0;
		StringBuilder current = new StringBuilder();
		foreach (char c in fields)
		{
			if (c == '(')
			{
				++depth;
			}
			else if (c == ')')
			{
				--depth;
			}
			if (c == ',' && depth == 0)
			{
				list.Add(current.ToString().Trim());
				current.Clear();
			}
			else
			{
				current.Append(c);
			}
		}
		list.Add(current.ToString().Trim());
		list.RemoveAll(s => s.Length == 0);
		return list;
	}

	static void ParseParameters(string text, Dictionary<string, string> parameters)
	{
		foreach (string pair in text.Split('&'))
		{
			if (pair.Length == 0)
			{
				continue;
			}
			int equals = pair.IndexOf('=');
			string key = equals < 0 ? pair : pair.Substring(0, equals);
			string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
			parameters[Unescape(key)] = Unescape(value);
		}
	}

	static string Unescape(string text)
	{
		return Uri.UnescapeDataString(text.Replace('+', ' '));
	}

	/// <summary>The fields of a form (its url-encoded body).</summary>
	static Dictionary<string, string> FormFields(WWWForm form)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		if (form != null && form.data != null)
		{
			ParseParameters(Encoding.UTF8.GetString(form.data), fields);
		}
		return fields;
	}

	static int Size(Dictionary<string, string> parameters, string name)
	{
		string text;
		int size;
		if (parameters.TryGetValue(name, out text) && int.TryParse(text, out size) && size > 0)
		{
			return size;
		}
		return 50;
	}

	#endregion

	static FBResult SignedIn(out SocialGraph graph, out JsonObject me)
	{
		graph = null;
		me = null;
		if (!ms_IsInitialized)
		{
			return Failure("FB.Init() has not been called");
		}
		if (!IsLoggedIn)
		{
			return Failure("(#102) An active access token must be used");
		}
		graph = SocialGraph.Load();
		me = graph == null ? null : graph.FindUser(ms_UserId);
		if (me == null)
		{
			return Failure("(#190) The signed-in user " + ms_UserId + " is not in the social graph");
		}
		return null;
	}

	static FBResult Failure(string error)
	{
		return new FBResult(null, error);
	}

	static void Answer(FacebookDelegate callback, FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.LogWarning("Facebook stand-in: " + result.Error);
		}
		if (callback != null)
		{
			callback(result);
		}
	}
}
