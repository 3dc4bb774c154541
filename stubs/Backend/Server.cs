// Stand-in for the game server: the entity backend (sessions, config, users, friends, account links), the payments
// backend (receipts) and the metrics backend (game_tracking), plus an answer for the client's reachability check,
// all on one HTTP listener on 127.0.0.1. The client's host names are pointed at it by UNITY_HOST_MAP. Users are kept
// in memory and, when Start is given a folder, saved there as JSON after every change (so that a second start finds
// them). Session keys live in memory only; a stale key gets 401, and the client then asks for a new session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pelvivio.JSON;

namespace Backend
{
	public class Server
	{
		public const string EntityPath = "/_ah/api/entity/v1/";
		public const string PaymentPath = "/_ah/api/redball_payment/v1/";
		public const string MetricsPath = "/_ah/api/game_tracking/v1/";
		public const string UsersFileName = "backend-users.json";
		public const string SocialGraphSetting = "FB_SOCIAL_GRAPH";
		// The time a new account's user holds as last_action_time: before any action.
		public const string NoActionTime = "0001-01-01T00:00:00";

		public class Receipt
		{
			public string AccountId;
			public string ReceiptText;
			public string PaymentNetwork;
			public string ProductId;
			public bool Verified;
		}

		public class MetricPost
		{
			public string Metric;
			public Dictionary<string, object> Params;
		}

		class Reply
		{
			public int Status;
			public string ContentType = "application/json; charset=utf-8";
			public string Text;
		}

		readonly object m_Lock = new object();
		readonly Dictionary<string, object> m_Config;
		readonly Dictionary<string, object> m_DefaultUser;

		// Account id -> user; identity ("UNITY:<token>", "FACEBOOK:<facebook user id>", ...) -> account id.
		readonly Dictionary<string, Dictionary<string, object>> m_Users = new Dictionary<string, Dictionary<string, object>>();
		readonly Dictionary<string, string> m_Identities = new Dictionary<string, string>();
		// One session key per identity: key -> identity and identity -> key.
		readonly Dictionary<string, string> m_Sessions = new Dictionary<string, string>();
		readonly Dictionary<string, string> m_KeyByIdentity = new Dictionary<string, string>();

		readonly List<Receipt> m_Receipts = new List<Receipt>();
		readonly List<MetricPost> m_MetricPosts = new List<MetricPost>();
		readonly List<string> m_Calls = new List<string>();
		readonly List<string> m_Errors = new List<string>();

		HttpListener m_Listener;
		Thread m_Thread;
		string m_DataFolder;
		int m_Port;

		// A deep copy in the data's plain shapes (objects, lists, long, double, string, bool).
		static object Copy(object value)
		{
			return Json.Deserialize(Json.Serialize(value));
		}

		/// <summary>
		/// config: the object getConfigData serves (the same object as the game's config.dat); default_user: the user
		/// a new account starts with (the same object as the game's user.dat). Both are copied.
		/// </summary>
		public Server(Dictionary<string, object> config, Dictionary<string, object> default_user)
		{
			if (config == null || default_user == null)
			{
				throw new ArgumentNullException(config == null ? "config" : "default_user");
			}
			m_Config = (Dictionary<string, object>)Copy(config);
			m_DefaultUser = (Dictionary<string, object>)Copy(default_user);
		}

		/// <summary>The social graph file of the Facebook stand-in, where a Facebook token is looked up (default: the
		/// FB_SOCIAL_GRAPH setting, read when used).</summary>
		public string SocialGraphPath { get; set; }

		public int Port { get { return m_Port; } }

		/// <summary>Listens on 127.0.0.1:port (0: a free port) and returns the port. With a data folder, the users
		/// saved there by an earlier start are loaded, and every change is saved there.</summary>
		public int Start(int port = 0, string data_folder = null)
		{
			lock (m_Lock)
			{
				if (data_folder != null)
				{
					Directory.CreateDirectory(data_folder);
					m_DataFolder = data_folder;
					Load();
				}
			}

			for (int attempt = 0; ; ++attempt)
			{
				int try_port = port != 0 ? port : FreePort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + try_port + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (port != 0 || attempt >= 10)
					{
						throw;
					}
					continue;
				}
				m_Listener = listener;
				m_Port = try_port;
				break;
			}

			m_Thread = new Thread(Listen);
			m_Thread.IsBackground = true;
			m_Thread.Name = "Backend stand-in";
			m_Thread.Start();
			Console.WriteLine("Backend stand-in: listening on 127.0.0.1:" + m_Port);
			return m_Port;
		}

		public void Stop()
		{
			if (m_Listener == null)
			{
				return;
			}
			m_Listener.Close();
			m_Thread.Join();
			m_Listener = null;
			m_Thread = null;
		}

		// What the server recorded (copies).
		public List<Receipt> Receipts { get { lock (m_Lock) { return new List<Receipt>(m_Receipts); } } }
		public List<MetricPost> MetricPosts { get { lock (m_Lock) { return new List<MetricPost>(m_MetricPosts); } } }
		/// <summary>"METHOD /path" of every request, in order.</summary>
		public List<string> Calls { get { lock (m_Lock) { return new List<string>(m_Calls); } } }
		/// <summary>Refused requests and actions that updateUser could not apply.</summary>
		public List<string> Errors { get { lock (m_Lock) { return new List<string>(m_Errors); } } }

		/// <summary>Account id -> stored user.</summary>
		public Dictionary<string, Dictionary<string, object>> Users
		{
			get
			{
				lock (m_Lock)
				{
					Dictionary<string, Dictionary<string, object>> copy = new Dictionary<string, Dictionary<string, object>>();
					foreach (KeyValuePair<string, Dictionary<string, object>> pair in m_Users)
					{
						copy[pair.Key] = (Dictionary<string, object>)Copy(pair.Value);
					}
					return copy;
				}
			}
		}

		/// <summary>The account of an identity: network and token (UNITY, AMAZON, GAMECENTER) or, for FACEBOOK, the
		/// Facebook user id; null when there is none.</summary>
		public string FindAccount(string network, string id)
		{
			lock (m_Lock)
			{
				string account;
				return m_Identities.TryGetValue(network + ":" + id, out account) ? account : null;
			}
		}

		public Dictionary<string, object> GetUser(string account_id)
		{
			lock (m_Lock)
			{
				Dictionary<string, object> user;
				return m_Users.TryGetValue(account_id ?? string.Empty, out user) ? (Dictionary<string, object>)Copy(user) : null;
			}
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_Listener.GetContext();
				}
				catch (Exception)
				{
					return; // closed by Stop
				}

				try
				{
					string body;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						body = reader.ReadToEnd();
					}
					Reply reply;
					lock (m_Lock)
					{
						reply = Dispatch(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
					}
					byte[] bytes = Encoding.UTF8.GetBytes(reply.Text);
					context.Response.StatusCode = reply.Status;
					context.Response.ContentType = reply.ContentType;
					context.Response.ContentLength64 = bytes.Length;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
				catch (Exception e)
				{
					Console.WriteLine("Backend stand-in: " + e.Message);
					try
					{
						context.Response.Abort();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		Reply Dispatch(string method, string path, string body)
		{
			m_Calls.Add(method + " " + path);

			// The reachability check (a plain GET of a web page).
			if (method == "GET" && path == "/")
			{
				return new Reply { Status = 200, ContentType = "text/html; charset=utf-8", Text = "<html><body>ok</body></html>" };
			}
			if (method != "POST")
			{
				return Error(404, method + " " + path + ": not found");
			}

			Dictionary<string, object> request = Json.Deserialize(body) as Dictionary<string, object>;
			if (request == null)
			{
				return Error(400, path + ": the body is not a JSON object");
			}

			if (path.StartsWith(MetricsPath) && path.Length > MetricsPath.Length)
			{
				m_MetricPosts.Add(new MetricPost { Metric = path.Substring(MetricsPath.Length), Params = request });
				return Ok(new Dictionary<string, object>());
			}
			if (path == PaymentPath + "verifyPremiumProduct")
			{
				return VerifyPremiumProduct(request);
			}
			if (path.StartsWith(EntityPath))
			{
				switch (path.Substring(EntityPath.Length))
				{
					case "getSession": return GetSession(request);
					case "getConfigData": return Ok(Data(m_Config));
					case "getUser": return GetUser(request);
					case "updateUser": return UpdateUser(request);
					case "getFriends": return GetFriends(request);
					case "linkUserAccounts": return LinkUserAccounts(request);
				}
			}
			return Error(404, path + ": no such function");
		}

		// {"game", "network", "token"} -> data = the session key of that identity (a new account if it has none).
		Reply GetSession(Dictionary<string, object> request)
		{
			string identity;
			Reply refused = ResolveIdentity(request, out identity);
			if (refused != null)
			{
				return refused;
			}
			if (!m_Identities.ContainsKey(identity))
			{
				string account = (m_Users.Count + 1).ToString();
				while (m_Users.ContainsKey(account))
				{
					account = (int.Parse(account) + 1).ToString();
				}
				Dictionary<string, object> user = (Dictionary<string, object>)Copy(m_DefaultUser);
				if (!user.ContainsKey("last_action_time"))
				{
					user["last_action_time"] = NoActionTime;
				}
				m_Users[account] = user;
				m_Identities[identity] = account;
				Save();
			}
			return Ok(Data(KeyFor(identity)));
		}

		Reply GetUser(Dictionary<string, object> request)
		{
			string identity;
			Reply refused = CheckSession(request, out identity);
			return refused ?? Ok(Data(m_Users[m_Identities[identity]]));
		}

		// {"actions": "<JSON list of {action, args}>"}: each action is applied in order with the game's own actions, as
		// the client replays actions.dat (Startup.Awake registers them in this process; they read the config through
		// Configure, which holds the config this server serves). One that cannot be applied is left out (and logged),
		// the others still count. last_action_time = the latest applied action's time.
		Reply UpdateUser(Dictionary<string, object> request)
		{
			string identity;
			Reply refused = CheckSession(request, out identity);
			if (refused != null)
			{
				return refused;
			}
			object actions = request.ContainsKey("actions") ? request["actions"] : null;
			if (actions is string)
			{
				actions = Json.Deserialize((string)actions);
			}
			if (!(actions is List<object>))
			{
				return Error(400, "updateUser: actions is not a list");
			}

			string account = m_Identities[identity];
			Dictionary<string, object> user = m_Users[account];
			int applied = 0;
			foreach (object entry in (List<object>)actions)
			{
				try
				{
					// Built one at a time, so that one that cannot be built leaves out no other, and applied to a copy, so
					// that an action that fails half-way leaves the user as it was.
					UserModelAction action = UserModelAction.ConstructActionList(new List<object> { entry })[0];
					Dictionary<string, object> changed = (Dictionary<string, object>)Copy(user);
					action.Apply(changed);
					object last;
					if (!changed.TryGetValue("last_action_time", out last) || !(last is string) || action.IsYoungerThan(DateTime.Parse((string)last)))
					{
						// The action's time as it serialises it: the posted last_action_time, else now.
						changed["last_action_time"] = ((Dictionary<string, object>)action.Serialise()["args"])["last_action_time"];
					}
					user = changed;
					++applied;
				}
				catch (Exception e)
				{
					Log("updateUser: account " + account + ": action " + Json.Serialize(entry) + " not applied: " + e.Message);
				}
			}
			m_Users[account] = user;
			Save();
			return Ok(Data(new Dictionary<string, object> { { "applied", applied }, { "last_action_time", user["last_action_time"] } }));
		}

		// {"social_ids": [facebook ids]} -> data = {"<id>": {"scores": {...}}} for the ids that have an account.
		Reply GetFriends(Dictionary<string, object> request)
		{
			string identity;
			Reply refused = CheckSession(request, out identity);
			if (refused != null)
			{
				return refused;
			}
			List<object> ids = request.ContainsKey("social_ids") ? request["social_ids"] as List<object> : null;
			if (ids == null)
			{
				return Error(400, "getFriends: social_ids is not a list");
			}
			Dictionary<string, object> friends = new Dictionary<string, object>();
			foreach (object id in ids)
			{
				string account;
				if (id is string && m_Identities.TryGetValue("FACEBOOK:" + id, out account))
				{
					object scores;
					m_Users[account].TryGetValue("score", out scores);
					friends[(string)id] = new Dictionary<string, object> { { "scores", scores ?? new Dictionary<string, object>() } };
				}
			}
			return Ok(Data(friends));
		}

		// {"network", "token"} with the current session: the identity joins the session's account; if it already has
		// an account of its own, the session's identity moves to that account instead (the linked account wins).
		// data = the session key of the linked identity.
		Reply LinkUserAccounts(Dictionary<string, object> request)
		{
			string current;
			Reply refused = CheckSession(request, out current);
			if (refused != null)
			{
				return refused;
			}
			string linked;
			refused = ResolveIdentity(request, out linked);
			if (refused != null)
			{
				return refused;
			}
			string account;
			if (m_Identities.TryGetValue(linked, out account))
			{
				m_Identities[current] = account;
			}
			else
			{
				m_Identities[linked] = m_Identities[current];
			}
			Save();
			return Ok(Data(KeyFor(linked)));
		}

		// {"receipt", "payment_network", "product_id"?}: recorded; verified when the product is a premium product of
		// the config and the receipt is not empty.
		Reply VerifyPremiumProduct(Dictionary<string, object> request)
		{
			string identity;
			Reply refused = CheckSession(request, out identity);
			if (refused != null)
			{
				return refused;
			}
			Receipt receipt = new Receipt
			{
				AccountId = m_Identities[identity],
				ReceiptText = request.ContainsKey("receipt") ? request["receipt"] as string : null,
				PaymentNetwork = request.ContainsKey("payment_network") ? request["payment_network"] as string : null,
				ProductId = request.ContainsKey("product_id") ? request["product_id"] as string : null
			};
			foreach (Dictionary<string, object> product in (List<object>)m_Config["RedballPremiumProduct"])
			{
				receipt.Verified |= (string)product["name"] == receipt.ProductId && !string.IsNullOrEmpty(receipt.ReceiptText);
			}
			m_Receipts.Add(receipt);
			return Ok(Data(new Dictionary<string, object> { { "product_id", receipt.ProductId }, { "verified", receipt.Verified } }));
		}

		Reply CheckSession(Dictionary<string, object> request, out string identity)
		{
			string key = request.ContainsKey("sessn_key") ? request["sessn_key"] as string : null;
			if (key == null || !m_Sessions.TryGetValue(key, out identity))
			{
				identity = null;
				return Error(401, "no valid session key");
			}
			return null;
		}

		// UNITY, AMAZON, GAMECENTER: the token is the identity. FACEBOOK: the Facebook user that the token was given
		// to, looked up in the Facebook stand-in's social graph (users[].access_token).
		Reply ResolveIdentity(Dictionary<string, object> request, out string identity)
		{
			identity = null;
			string network = request.ContainsKey("network") ? request["network"] as string : null;
			string token = request.ContainsKey("token") ? request["token"] as string : null;
			if (string.IsNullOrEmpty(network) || string.IsNullOrEmpty(token))
			{
				return Error(400, "network and token are needed");
			}
			if (network == "FACEBOOK")
			{
				token = FacebookUserOf(token);
				if (token == null)
				{
					return Error(401, "unknown Facebook access token");
				}
			}
			identity = network + ":" + token;
			return null;
		}

		string FacebookUserOf(string access_token)
		{
			string path = SocialGraphPath ?? Environment.GetEnvironmentVariable(SocialGraphSetting);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return null;
			}
			string text;
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				text = reader.ReadToEnd();
			}
			Dictionary<string, object> graph = Json.Deserialize(text) as Dictionary<string, object>;
			List<object> users = graph != null && graph.ContainsKey("users") ? graph["users"] as List<object> : null;
			foreach (object entry in users ?? new List<object>())
			{
				Dictionary<string, object> user = entry as Dictionary<string, object>;
				if (user != null && user.ContainsKey("access_token") && access_token.Equals(user["access_token"]) && user.ContainsKey("id"))
				{
					return Convert.ToString(user["id"], System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			return null;
		}

		// Keys start with letters and a dash, so the client's reply parser keeps them as text.
		string KeyFor(string identity)
		{
			string key;
			if (!m_KeyByIdentity.TryGetValue(identity, out key))
			{
				key = "sk-" + Guid.NewGuid().ToString("N");
				m_KeyByIdentity[identity] = key;
				m_Sessions[key] = identity;
			}
			return key;
		}

		static Dictionary<string, object> Data(object data)
		{
			return new Dictionary<string, object> { { "data", data } };
		}

		static Reply Ok(Dictionary<string, object> reply)
		{
			return new Reply { Status = 200, Text = Json.Serialize(reply) };
		}

		Reply Error(int status, string message)
		{
			Log(status + " " + message);
			Dictionary<string, object> error = new Dictionary<string, object> { { "code", status }, { "message", message } };
			return new Reply { Status = status, Text = Json.Serialize(new Dictionary<string, object> { { "error", error } }) };
		}

		void Log(string message)
		{
			m_Errors.Add(message);
			Console.WriteLine("Backend stand-in: " + message);
		}

		// The saved file: {"users": {"<account>": user}, "identities": {"<identity>": "<account>"}}.
		void Load()
		{
			string path = Path.Combine(m_DataFolder, UsersFileName);
			if (!File.Exists(path))
			{
				return;
			}
			Dictionary<string, object> saved = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
			if (saved == null)
			{
				Log(path + ": not a JSON object; starting without users");
				return;
			}
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)saved["users"])
			{
				m_Users[pair.Key] = (Dictionary<string, object>)pair.Value;
			}
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)saved["identities"])
			{
				m_Identities[pair.Key] = (string)pair.Value;
			}
		}

		void Save()
		{
			if (m_DataFolder == null)
			{
				return;
			}
			Dictionary<string, object> saved = new Dictionary<string, object> { { "users", m_Users }, { "identities", m_Identities } };
			string path = Path.Combine(m_DataFolder, UsersFileName);
			File.WriteAllText(path + ".tmp", Json.Serialize(saved));
			File.Move(path + ".tmp", path, true);
		}
	}
}
