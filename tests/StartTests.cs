using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void BootLoadsTheConfigAndUserAndReachesTheServer()
	{
		Boot();

		Assert.True(Configure.CrewTemplates.Count > 0);
		Assert.Contains("POST /_ah/api/entity/v1/getSession", Server.Calls);
		Assert.Contains("POST /_ah/api/entity/v1/getConfigData", Server.Calls);
		// The config reply was applied and saved for the next offline start.
		Assert.True(File.Exists(Path.Combine(DataPath, "config.dat")));
		// The platform is ANDROID: NativeX, whose adverts never load.
		Assert.IsType<Pelvivio.Advertising.NativeX.AdManager>(Pelvivio.Advertising.AdManager.instance);

		// getUser's reply is adopted at the next synchronisation; its time stays text through the reply parser.
		Player.SynchroniseWithServer();
		Assert.IsType<string>(Player.UserData["last_action_time"]);
		Assert.True(File.Exists(Path.Combine(DataPath, "user.dat")));
	}

	[Fact]
	public void SessionRepliesWithoutAKeyOrWithADigitKeyLeaveTheCallsRunning()
	{
		// The first session reply is no object; the next holds a key of digits. The config and user replies hold no data.
		ConcurrentQueue<string> calls = new ConcurrentQueue<string>();
		HttpListener server = Answer(calls, new Dictionary<string, string[]> { { "getSession", new[] { "[]", "{\"data\":\"12345\"}" } },
			{ "getConfigData", new[] { "{}" } }, { "getUser", new[] { "{}" } } });
		Program.CreateRoot();
		Assert.True(RunUntilServed(() => calls.Any(call => call.StartsWith("getConfigData"))));
		Assert.True(FrameLoop.RunUntil(() => calls.Count(call => call.StartsWith("getSession")) == 2, 3000));
		PelvivioBackend.Call("getUser?fields=data", new Dictionary<string, object>(), Player.ReceiveUserDataFromServer, null);
		Assert.True(RunUntilServed(() => calls.Any(call => call.StartsWith("getUser") && call.Contains("\"sessn_key\":\"12345\""))));
		server.Close();
	}

	/// <summary>A game server that answers each function named with its replies in turn (the last one again after
	/// them) and any other call with 404; calls gets "function body" of each.</summary>
	internal static HttpListener Answer(ConcurrentQueue<string> calls, Dictionary<string, string[]> replies)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://" + address + "/");
		listener.Start();
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					string function = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
					int answered = calls.Count(call => call.StartsWith(function + " "));
					calls.Enqueue(function + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
					string[] texts;
					context.Response.StatusCode = replies.TryGetValue(function, out texts) ? 200 : 404;
					byte[] reply = Encoding.UTF8.GetBytes(texts != null ? texts[Math.Min(answered, texts.Length - 1)] : "{}");
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "backend.example=" + address + ";www.facebook.com=" + address + ";metrics-backend.example=127.0.0.1:1");
		return listener;
	}

	[Fact]
	public void OfflineStartRunsOnTheShippedData()
	{
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "backend.example=127.0.0.1:1;metrics-backend.example=127.0.0.1:1;www.facebook.com=127.0.0.1:1");
		Program.CreateRoot();
		Assert.True(RunUntilServed(() => true));

		Assert.Equal(4, Configure.CrewTemplates.Count);
		Assert.Equal(100L, Player.UserData["grind"]);
		Assert.Equal("Your crew misses you!", PelvivioGUIText.GetLocalisedText("away_for_day_msg"));
		// OnConfigurationComplete of the shipped config reached billing; nothing came to save.
		Assert.Equal(5, Unibiller.AllPurchasableItems.Length);
		Assert.False(File.Exists(Path.Combine(DataPath, "config.dat")));
	}

	[Fact]
	public void SaveFilesAreFoundByTheNextStart()
	{
		Boot();
		Player.SynchroniseWithServer();
		Server.Stop();
		Player.SetScore(0, 3);
		Assert.True(Player.CanTriggerOnce("first_time_purchase"));
		Unibiller.CompletePurchaseForTest("com.bravaza.game.google.premium_currency_pack_small", "receipt-1");
		Assert.False(Player.CanTriggerOnce("first_time_purchase"));
		foreach (string name in new[] { "user.dat", "actions.dat", "send.dat", "receipts.dat" })
		{
			// Encrypted: no JSON text on disk.
			Assert.Null(Pelvivio.JSON.Json.Deserialize(File.ReadAllText(Path.Combine(DataPath, name))));
		}
		Assert.Equal("{\"first_time_purchase\":true}", File.ReadAllText(Path.Combine(DataPath, "triggeronce.dat")));

		Restart();
		// user.dat with actions.dat replayed: the score's grind and the purchase's premium.
		Assert.Equal(150L, Player.UserData["grind"]);
		Assert.Equal(30L, Player.UserData["premium"]);
		Assert.Equal(2, PelvivioFileHelpers.LoadListFromDisk("send.dat", true).Count);
		Assert.False(Player.CheckSetTriggerOnce("first_time_purchase"));
		Assert.True(RunUntilServed(() => Server.Receipts.Count > 0));
		Assert.True(Server.Receipts[0].Verified);
		Assert.Empty(PelvivioFileHelpers.LoadListFromDisk("receipts.dat", true));
	}

	[Fact]
	public void SyncSendsTheActionsAndKeepsThemWhileOffline()
	{
		Boot();
		Player.SetScore(0, 3);
		Player.SynchroniseWithServer();
		// An action taken while the call is under way stays to be sent with the next one.
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 10));
		Assert.True(RunUntilServed(() => true));
		Assert.Equal("takeDamage", ((Dictionary<string, object>)Assert.Single(PelvivioFileHelpers.LoadListFromDisk("send.dat", true)))["action"]);
		Player.SynchroniseWithServer();
		Assert.True(RunUntilServed(() => !File.Exists(Path.Combine(DataPath, "send.dat"))));
		string account = Server.FindAccount("UNITY", PelvivioBackend.GetUnityUserId());
		Assert.Equal(150L, Server.GetUser(account)["grind"]);

		// The next getUser brings the server's copy; the action it already holds is not applied twice.
		PelvivioBackend.Call("getUser?fields=data", new Dictionary<string, object>(), Player.ReceiveUserDataFromServer, null);
		Assert.True(RunUntilServed(() => true));
		Player.SynchroniseWithServer();
		Assert.Equal(150L, Player.UserData["grind"]);

		Server.Stop();
		Player.SetScore(1, 2);
		Player.SynchroniseWithServer();
		Assert.True(RunUntilServed(() => true));
		List<object> unsent = PelvivioFileHelpers.LoadListFromDisk("send.dat", true);
		Assert.Equal("setScore", ((Dictionary<string, object>)Assert.Single(unsent))["action"]);
	}

	[Fact]
	public void MetricsArePostedAndThoseThatFailWaitForTheNextStart()
	{
		// A device whose culture counts years in another calendar.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("th-TH");
		Boot();
		Assert.True(RunUntilServed(() => Server.MetricPosts.Exists(post => post.Metric == "trackStartGame")));
		Backend.Server.MetricPost start = Server.MetricPosts.Find(post => post.Metric == "trackStartGame");
		Assert.Equal(true, start.Params["install"]);
		Assert.Equal("ANDROID", start.Params["platform"]);
		Assert.StartsWith(DateTime.UtcNow.Year + "-", (string)start.Params["time"]);
		CultureInfo.CurrentCulture = culture;
		// The start's other posts are all in, so that only the one below meets the failing server.
		FieldInfo queue = typeof(PelvivioMetrics).GetField("m_MetricPostQueue", BindingFlags.NonPublic | BindingFlags.Static);
		Assert.True(FrameLoop.RunUntil(() => ((IList)queue.GetValue(null)).Count == 0, 3000));

		// A metrics server that takes each post and closes the connection: the post fails.
		Server.Stop();
		TcpListener refuser = new TcpListener(IPAddress.Loopback, 0);
		refuser.Start();
		int posts = 0;
		new Thread(() => { try { while (true) { refuser.AcceptTcpClient().Close(); Interlocked.Increment(ref posts); } } catch (SocketException) { } }) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "metrics-backend.example=" + refuser.LocalEndpoint + ";" + Environment.GetEnvironmentVariable("UNITY_HOST_MAP"));
		PelvivioMetrics.TrackItemUsed("health_small");
		// The first failure waits 2 s (60 frames), the second 4 s (120 frames) before the post is sent again.
		Assert.True(FrameLoop.RunUntil(() => Volatile.Read(ref posts) >= 2, 3000));
		Assert.False(FrameLoop.RunUntil(() => Volatile.Read(ref posts) > 2, 110));
		Assert.True(FrameLoop.RunUntil(() => Volatile.Read(ref posts) > 2, 3000));
		refuser.Stop();
		FrameLoop.Quit();
		Assert.Contains(PelvivioFileHelpers.LoadListFromDisk("metrics.dat", true), post => ((Dictionary<string, object>)post)["metric"].Equals("trackItemUsed"));

		Restart();
		Assert.True(RunUntilServed(() => Server.MetricPosts.Exists(post => post.Metric == "trackItemUsed")));
		Assert.False(File.Exists(Path.Combine(DataPath, "metrics.dat")));

		// A scene reload: the old metrics object saves the unsent post as it goes, the new one sends it once.
		GameObject root = GameObject.Find("Startup");
		PelvivioMetrics.TrackStateStart("map");
		UnityEngine.Object.DestroyImmediate(root.GetComponent<PelvivioMetrics>());
		root.AddComponent<PelvivioMetrics>();
		Assert.True(FrameLoop.RunUntil(() => Server.MetricPosts.Exists(post => post.Metric == "trackStateStart"), 3000));
		Assert.False(FrameLoop.RunUntil(() => Server.MetricPosts.FindAll(post => post.Metric == "trackStateStart").Count > 1, 600));
	}

	[Fact]
	public void NotificationsAreScheduledInTheBackgroundAndCancelledOnResume()
	{
		Boot();
		Player.SetScore(0, 3);
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 10));

		FrameLoop.Pause(true);
		// A day, a week, the crew healed (10 health at 1 a minute) and the level 0 cash bank full (200 at 40 an hour).
		Assert.Equal(4, ELANManager.ScheduledNotifications.Count);
		Assert.InRange(Delay("OnTeamHealed"), 599, 600);
		Assert.InRange(Delay("OnCashGenerated"), 17990, 18000);
		FrameLoop.Pause(false);
		Assert.Empty(ELANManager.ScheduledNotifications);

		FrameLoop.Quit();
		Assert.Equal(4, ELANManager.ScheduledNotifications.Count);
	}

	[Fact]
	public void TextsAreLocalisedAndFollowTheirBindings()
	{
		// A text built before the bindings are registered takes them up when it is set again.
		PelvivioGUIText stars = new GameObject("stars").AddComponent<PelvivioGUIText>();
		stars.text = "Stars: $player_star_count";
		FrameLoop.Step();
		Boot();
		stars.text = "Stars: $player_star_count";
		Assert.Equal("Stars: 0", stars.text);
		PelvivioGUIText title = new GameObject("title").AddComponent<PelvivioGUIText>();
		PelvivioGUIText grind = new GameObject("grind").AddComponent<PelvivioGUIText>();
		title.text = "level_0";
		grind.text = "Grind: $player_grind_currency";
		Assert.Equal("Level 0", title.text);
		Assert.Equal("Grind: 100", grind.text);

		Player.SetScore(0, 3);
		Assert.Equal("Grind: 150", grind.text);
		Assert.Equal("Stars: 3", stars.text);

		// Of two bound names, the shorter one leaves the longer whole.
		PelvivioGUIText.AddKeyToValueDataBinding("hp", new ObservedValue<int>(30));
		PelvivioGUIText.AddKeyToValueDataBinding("hpmax", new ObservedValue<int>(50));
		title.text = "$hp/$hpmax";
		Assert.Equal("30/50", title.text);
	}

	static long Delay(string id)
	{
		return ELANManager.ScheduledNotifications.Find(notification => notification.ID == id.GetHashCode()).delay;
	}
}
