/*
 * Tests of the game's Facebook features: sign-in, friends, invites, leaderboard, map markers and
 * inbox requests, run against a social-graph file under DataPath and a local backend. SeedFriends
 * writes the graph and the server's users file before Boot, so the graph must exist before the
 * game starts or signs in. The Make helpers build inactive screens, register their row prefabs
 * under the names Dispose later clears, and return the screen for a test to activate. Assertions
 * then read the game's effects back through Requests, which re-parses the graph file, and Metric,
 * which waits for the matching posted metric.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SocialTests : GameTest
{
	/// <summary>
	/// The Make helpers register these three prefab names; clearing them here stops one test's row
	/// or map templates from being picked up by the next.
	/// </summary>
	public override void Dispose()
	{
		Resources.SetPrefab("inbox_item", null);
		Resources.SetPrefab("leaderboard_item", null);
		Resources.SetPrefab("Map001", null);
		base.Dispose();
	}

	string GraphPath
	{
		// Requests parses this file again on each call, so it sees whatever the game has written
		// since the last read.
		get { return Path.Combine(DataPath, "social-graph.json"); }
	}

	/// <summary>
	/// Before Boot: Ann (100) has three friends, Bob (101) and Dan (103) who play, Cat (102) who does not; Bob and
	/// Dan already have accounts on the server (Bob: 3 + 2 stars, on level 2; Dan: 1 star, on level 1).
	/// </summary>
	void SeedFriends()
	{
		// Cat has no "installed" flag, and only Ann lists friends; the later friend, invite and
		// leaderboard assertions rest on that split.
		File.WriteAllText(GraphPath, @"{""app_id"": ""1"", ""users"": [
			{""id"": ""100"", ""name"": ""Ann Lee"", ""installed"": true, ""friends"": [""101"", ""102"", ""103""]},
			{""id"": ""101"", ""name"": ""Bob Kay"", ""installed"": true}, {""id"": ""102"", ""name"": ""Cat Roe""},
			{""id"": ""103"", ""name"": ""Dan Orr"", ""installed"": true}]}");
		// The directory must exist before the users file can be written into it.
		Directory.CreateDirectory(Path.Combine(DataPath, "server"));
		// Server users 8 and 9 are tied to Facebook ids 101 and 103 through "identities"; each
		// score maps a level index to stars, so Bob's 3 + 2 makes the 5 the leaderboard shows.
		File.WriteAllText(Path.Combine(DataPath, "server", Backend.Server.UsersFileName), @"{
			""users"": {""8"": {""score"": {""0"": 3, ""1"": 2}}, ""9"": {""score"": {""0"": 1}}},
			""identities"": {""FACEBOOK:101"": ""8"", ""FACEBOOK:103"": ""9""}}");
	}

	/// <summary>The pending requests of the social graph: recipient id -> the request.</summary>
	List<JsonNode> Requests(string to)
	{
		List<JsonNode> requests = new List<JsonNode>();
		// Callers query only after a send has written the "apprequests" array into the graph.
		foreach (JsonNode request in JsonNode.Parse(File.ReadAllText(GraphPath))["apprequests"].AsArray())
		{
			// Matches on recipient only, so requests from any sender or application count, kept in
			// file order; the inbox test relies on that order.
			if ((string)request["to"]["id"] == to)
			{
				requests.Add(request);
			}
		}
		return requests;
	}

	/// <summary>The action a request carries, as the game decodes it.</summary>
	static string Action(JsonNode request)
	{
		string social_id;
		List<UserModelAction> actions;
		// Decodes with the game's own decoder, so this checks what the game would read; the sender
		// id is discarded.
		RequestPayload.DecodeActionsPayload((string)request["data"], out social_id, out actions);
		// Fails unless the request carries exactly one action.
		return Assert.Single(actions).Action;
	}

	/// <summary>The trackFacebookRequest metric of this request, once posted.</summary>
	Dictionary<string, object> Metric(string request)
	{
		// The metric name alone is not enough, since one test can post several
		// trackFacebookRequest metrics; the "request" parameter tells them apart.
		Predicate<Backend.Server.MetricPost> match = post => post.Metric == "trackFacebookRequest" && request.Equals(post.Params["request"]);
		// Metrics are posted asynchronously, so the check keeps serving the backend until a
		// matching post appears.
		Assert.True(RunUntilServed(() => Server.MetricPosts.Exists(match)));
		// Find takes the first match; when a kind is posted twice, the earlier post's parameters
		// are the ones returned.
		return Server.MetricPosts.Find(match).Params;
	}

	/// <summary>The component (added if missing) of the object at path under parent (made if missing).</summary>
	static T Part<T>(GameObject parent, string path) where T : Component
	{
		Transform t = parent.transform;
		// Each '/'-separated segment is looked up under the previous one, so calls sharing a
		// prefix, such as "scroll/grid" and then "scroll", land on the same objects.
		foreach (string name in path.Split('/'))
		{
			Transform child = t.Find(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				// SetParent with false keeps the new child's local position and scale instead of
				// its world ones.
				child.SetParent(t, false);
			}
			t = child;
		}
		T component = t.GetComponent<T>();
		// An existing component is reused, so calling again with the same path and type returns
		// the same instance.
		return component != null ? component : t.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// A player of the social graph signs in through the game: the first after the game's own Facebook start, any
	/// other as another player on this device.
	/// </summary>
	void SignIn(string user)
	{
		// Only a second sign-in takes this branch: the SDK is reset and initialized again with
		// FB_USER cleared before the next user is set.
		if (FB.IsLoggedIn)
		{
			// The earlier player signs out.
			FB.ResetForTest();
			Environment.SetEnvironmentVariable("FB_USER", null);
			FB.Init(null);
		}
		Assert.True(FrameLoop.RunUntil(() => FB.IsInitialized, 3000));
		// FB_USER chooses which graph user the following login acts as.
		Environment.SetEnvironmentVariable("FB_USER", user);
		PelvivioFacebook.LoginToFacebook();
		// Waiting for this user's own id keeps the previous player's data from satisfying the
		// wait.
		Assert.True(RunUntilServed(() => PelvivioFacebook.PlayerUserData != null && PelvivioFacebook.PlayerUserData.Id == user));
	}

	/// <summary>The inbox screen and its row prefab as the prefabs hold them; the badge on the root's Inbox.</summary>
	InboxScreen MakeInboxScreen(Inbox inbox)
	{
		GameObject item = new GameObject("inbox_item");
		// The template stays inactive; only the game's instances are shown.
		item.SetActive(false);
		item.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 100);
		// Each row holds all four message kinds, each hidden; the screen turns on the one that
		// fits, and Rows keeps only active kinds.
		foreach (string kind in new[] { "message_pizza", "message_pizza_request", "message_gate_request", "message_gate" })
		{
			Part<RawImage>(item, kind + "/sprite_friend");
			Part<PelvivioGUIText>(item, kind + "/text_friend_name");
			Part<Button>(item, kind + "/open_dialogue/button_open");
			item.transform.Find(kind).gameObject.SetActive(false);
		}
		Resources.SetPrefab("inbox_item", item);
		inbox.m_HasMessagesIndicator = new GameObject("badge");
		// The inbox test reads the message count from this text.
		Part<PelvivioGUIText>(inbox.m_HasMessagesIndicator, "badge_amount_text");

		GameObject screen = new GameObject("panel_inbox");
		// Built inactive, so a test's SetActive(true) is what opens the screen.
		screen.SetActive(false);
		InboxScreen inbox_screen = screen.AddComponent<InboxScreen>();
		inbox_screen.m_Grid = Part<VerticalLayoutGroup>(screen, "scroll/grid").gameObject;
		inbox_screen.m_Grid.AddComponent<RectTransform>();
		inbox_screen.m_ScrollView = Part<ScrollRect>(screen, "scroll").gameObject;
		inbox_screen.m_Inbox = inbox;
		return inbox_screen;
	}

	/// <summary>The leaderboard screen and its row prefab as the prefabs hold them.</summary>
	static LeaderboardScreen MakeLeaderboardScreen()
	{
		GameObject item = new GameObject("leaderboard_item");
		item.SetActive(false);
		item.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 100);
		// The leaderboard test calls Send on this component of Bob's row and checks the sent
		// sprite and the button's interactable flag.
		item.AddComponent<SendPizzaRequest>();
		Part<Button>(item, "button_send_gift");
		Part<Transform>(item, "button_send_gift/sprite_gift_sent");
		Part<Image>(item, "plate_background");
		Part<RawImage>(item, "image_facebook");
		// The leaderboard test reads these three texts of each row.
		foreach (string text in new[] { "name", "xp_image/xp_number", "rank" })
		{
			Part<PelvivioGUIText>(item, text);
		}
		Resources.SetPrefab("leaderboard_item", item);

		GameObject screen = new GameObject("panel_leaderboard");
		screen.SetActive(false);
		LeaderboardScreen leaderboard = screen.AddComponent<LeaderboardScreen>();
		leaderboard.m_Grid = Part<VerticalLayoutGroup>(screen, "scroll/grid").gameObject;
		leaderboard.m_Grid.AddComponent<RectTransform>();
		leaderboard.m_ScrollView = Part<ScrollRect>(screen, "scroll").gameObject;
		return leaderboard;
	}

	/// <summary>
	/// The world map as the scene holds it: the controller, the marker spawner with its marker and info bubble
	/// prefabs, and the map prefab with objectives for levels 1 and 2.
	/// </summary>
	static MapController MakeMap()
	{
		GameObject marker = new GameObject("marker_base");
		// Marker and info bubble are inactive templates for the spawner to copy.
		marker.SetActive(false);
		Part<Animator>(marker, "base");
		GameObject social = new GameObject("panel_social");
		social.SetActive(false);
		MapMarkerInfoBubble bubble = social.AddComponent<MapMarkerInfoBubble>();
		bubble.FriendPanel = Part<Button>(social, "friend").gameObject;
		Part<RawImage>(social, "friend/sprite_friend");
		// PizzaPanel is "pizza", two levels above the button, so both plates sit under it.
		bubble.PizzaPanel = Part<Button>(social, "pizza/plate_send/button_ask_pizza").transform.parent.parent.gameObject;
		Part<Button>(social, "pizza/plate_ask/button_send_pizza");
		bubble.EnvelopePanel = Part<Transform>(social, "envelope").gameObject;
		bubble.EnvelopeOpenedPanel = Part<Transform>(social, "envelope/opened").gameObject;
		bubble.EnvelopeClosedPanel = Part<Transform>(social, "envelope/closed").gameObject;
		// UnlockablePanel is the "unlock" object holding the sprite.
		bubble.UnlockablePanel = Part<Image>(social, "unlock/sprite_unlock").transform.parent.gameObject;
		GameObject map = new GameObject("Map001");
		// Markers for levels 1 and 2 appear under these objectives; the map test finds Bob on
		// MapObjective2 and Dan on MapObjective1 in "Map001(Clone)".
		Part<Transform>(map, "Objectives/MapObjective1");
		Part<Transform>(map, "Objectives/MapObjective2");
		Resources.SetPrefab("Map001", map);

		GameObject scene = new GameObject("map_scene");
		// The scene is turned on only at the end, after every field is assigned.
		scene.SetActive(false);
		MapMarkerSpawner spawner = Part<MapMarkerSpawner>(scene, "spawner");
		spawner.m_markerBase = marker;
		spawner.m_panel_marker_social = social;
		spawner.m_panel_level_confirm = Part<Transform>(scene, "panel_level_confirm").gameObject;
		MapController controller = scene.AddComponent<MapController>();
		controller.m_MarkerSpawner = spawner;
		controller.m_LevelsInMap001 = 6;
		controller.m_levelSplineFacingCamera = Part<Camera>(scene, "spline_camera");
		controller.m_panel_map_load = Part<Transform>(scene, "panel_map_load").gameObject;
		foreach (string button in new[] { "Map001", "Map002", "Map002_locked", "Map003", "Map003_locked" })
		{
			Part<Image>(controller.m_panel_map_load, "buttons/" + button);
		}
		scene.SetActive(true);
		return controller;
	}

	/// <summary>The rows the screen shows, each as its shown message object.</summary>
	static List<Transform> Rows(InboxScreen screen)
	{
		List<Transform> rows = new List<Transform>();
		foreach (Transform row in screen.m_Grid.transform)
		{
			foreach (Transform message in row)
			{
				// Both the row instance and the message kind must be active; rows come back in
				// grid order.
				if (row.gameObject.activeSelf && message.gameObject.activeSelf)
				{
					rows.Add(message);
				}
			}
		}
		return rows;
	}

	static void Press(Transform row)
	{
		// Invokes the click handlers directly, without any input event.
		row.Find("open_dialogue/button_open").GetComponent<Button>().onClick.Invoke();
	}

	static string Text(Transform row, string path = "text_friend_name")
	{
		return row.Find(path).GetComponent<PelvivioGUIText>().text;
	}

	[Fact]
	public void FacebookStartsOnlyOnceItIsReachable()
	{
		Server = Program.StartServer();
		// The original map is kept so that removing the override restores exactly what was there.
		string hosts = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
		// Port 1 on the loopback address makes Facebook unreachable while other hosts keep their
		// mapping.
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "www.facebook.com=127.0.0.1:1;" + hosts);
		int not_found = 0;
		Pelvivio.Messaging.RegisterMessage("FacebookConnectionNotFoundYet", delegate { ++not_found; });
		Program.CreateRoot();

		// Two failed tries are awaited before Facebook is made reachable again.
		Assert.True(FrameLoop.RunUntil(() => not_found == 2, 3000));
		Assert.False(FB.IsInitialized);
		// The time of the second failure; the next, successful try must come at least 8 s later.
		float failed = Time.time;
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", hosts);
		Assert.True(FrameLoop.RunUntil(() => FB.IsInitialized, 3000));
		// Each failure doubles the wait: 2 s, 4 s, then 8 s before the try that reaches it.
		Assert.True(Time.time - failed >= 8);
		// No further failure is reported once the host resolves again.
		Assert.Equal(2, not_found);
	}

	[Fact]
	public void SignInLinksTheAccountLoadsFriendsAndInvitesTheOthers()
	{
		SeedFriends();
		Boot();
		Assert.True(FrameLoop.RunUntil(() => FB.IsInitialized, 3000));
		PelvivioFacebookGUIHelper login = new GameObject("button_login").AddComponent<PelvivioFacebookGUIHelper>();
		// The login button is told not to show itself just because Facebook is online; after login
		// it must be hidden.
		login.ActivateWhenFacebookOnline = false;
		PelvivioFacebookGUIHelper invite = new GameObject("button_invite").AddComponent<PelvivioFacebookGUIHelper>();
		// The invite button starts hidden and appears only once signed in.
		Assert.False(invite.gameObject.activeSelf);
		PelvivioGUIText player_name = new GameObject("player_name").AddComponent<PelvivioGUIText>();
		// The placeholder must be replaced by the signed-in player's name.
		player_name.text = "$player_name";

		login.OnButtonLoginToFacebook();
		Assert.True(RunUntilServed(() => PelvivioFacebook.Friends != null));

		// Signing in links the device's Unity account and Facebook id 100 to one backend account.
		Assert.Equal(Server.FindAccount("UNITY", PelvivioBackend.GetUnityUserId()), Server.FindAccount("FACEBOOK", "100"));
		// Cat, who has neither an install flag nor a server account, is left out; the player's own
		// entry is part of the list.
		Assert.Equal(new[] { "Bob Kay", "Dan Orr", "Ann Lee" }, Array.ConvertAll(PelvivioFacebook.Friends, friend => friend.Name));
		Assert.Equal("Ann Lee", player_name.text);
		Assert.False(login.gameObject.activeSelf);
		Assert.True(invite.gameObject.activeSelf);
		Dictionary<string, object> connect = Server.MetricPosts.Find(post => post.Metric == "trackFacebookConnect").Params;
		// All three of Ann's friends are counted, but only Bob and Dan as installed.
		Assert.Equal(3L, connect["nb_friends"]);
		Assert.Equal(2L, connect["nb_friends_installed"]);

		invite.OnButtonInviteFriends();
		// The invite reaches only Cat, the friend without the game.
		Assert.Single(Requests("102"));
		Assert.Empty(Requests("101"));
		Assert.Equal(1L, Metric("invite_friends")["recipient_count"]);

		// The next start keeps the sign-in: with no login press, the session is on Facebook and the friends load again.
		Restart();
		Assert.True(RunUntilServed(() => PelvivioFacebook.Friends != null));
		Assert.True(PelvivioFacebook.FacebookAttached);
		// The private static field is read by reflection to confirm the network chosen on restart.
		Assert.Equal("FACEBOOK", typeof(PelvivioBackend).GetField("m_CurrentNetwork", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
	}

	[Fact]
	public void FriendsTheServerWasNotAskedForAreLeftOut()
	{
		SeedFriends();
		// This test starts the root directly, so the graph path and user are handed to the SDK
		// through the environment.
		Environment.SetEnvironmentVariable("FB_SOCIAL_GRAPH", GraphPath);
		Environment.SetEnvironmentVariable("FB_USER", "100");
		// A server whose friend reply also holds someone who is no installed friend of Ann's.
		HttpListener server = StartTests.Answer(new ConcurrentQueue<string>(), new Dictionary<string, string[]> { { "/", new[] { "ok" } },
			{ "getSession", new[] { "{\"data\":\"key-1\"}" } }, { "linkUserAccounts", new[] { "{\"data\":\"key-2\"}" } },
			{ "getFriends", new[] { "{\"data\":{\"101\":{\"scores\":{\"0\":3}},\"102\":{\"scores\":{}}}}" } } });
		Program.CreateRoot();
		Assert.True(FrameLoop.RunUntil(() => FB.IsInitialized, 3000));
		PelvivioFacebook.LoginToFacebook();
		Assert.True(RunUntilServed(() => PelvivioFacebook.Friends != null));
		// Both Cat and Dan are dropped, leaving Bob and the player.
		Assert.Equal(new[] { "Bob Kay", "Ann Lee" }, Array.ConvertAll(PelvivioFacebook.Friends, friend => friend.Name));
		server.Close();
	}

	[Fact]
	public void AppLinksAreUpdatedAndEachCallerLearnsTheOutcome()
	{
		// One app link host is seeded; the update must rename it in the graph file.
		File.WriteAllText(GraphPath, @"{""app_id"": ""1"", ""users"": [{""id"": ""100"", ""name"": ""Ann Lee""}],
			""app_link_hosts"": [{""id"": ""5"", ""name"": ""Rumble""}]}");
		Boot();
		SignIn("100");
		PelvivioFacebook.AppLinkInfo link = Assert.Single(PelvivioFacebook.AppLinkInfos);
		link.Name = "Rumble City";
		List<FBResult> results = new List<FBResult>();
		// Each call answers through its own callback, so two results are expected; only the
		// update's error is checked.
		PelvivioFacebook.UpdateAppLink(link, "secret", results.Add);
		PelvivioFacebook.CreateAppLink(link, "secret", results.Add);
		Assert.Equal(2, results.Count);
		Assert.Null(results[0].Error);
		Assert.Equal("Rumble City", (string)JsonNode.Parse(File.ReadAllText(GraphPath))["app_link_hosts"][0]["name"]);
	}

	[Fact]
	public void LeaderboardRanksThePlayerAmongFriendsAndSendsAPizza()
	{
		SeedFriends();
		GameObject root = Boot();
		SignIn("100");
		// Ann's 3 stars on level index 0 put her between Bob's 5 and Dan's 1.
		Player.SetScore(0, 3);
		LeaderboardScreen leaderboard = MakeLeaderboardScreen();

		leaderboard.gameObject.SetActive(true);
		List<string> rows = new List<string>();
		foreach (Transform row in leaderboard.m_Grid.transform)
		{
			rows.Add(Text(row, "rank") + " " + Text(row, "name") + " " + Text(row, "xp_image/xp_number")
				+ (row.Find("button_send_gift").gameObject.activeSelf ? " gift" : ""));
		}
		// The gift button shows on friends' rows only, never on the player's own.
		Assert.Equal(new[] { "1 Bob Kay 5 gift", "2 Ann Lee 3", "3 Dan Orr 1 gift" }, rows);
		// Ann's row is at index 1 of three, which gives the expected 1 - 1/3, checked to three
		// decimals.
		Assert.Equal(1 - 1 / 3f, leaderboard.m_ScrollView.GetComponent<ScrollRect>().normalizedPosition.y, 3);

		Transform bob = leaderboard.m_Grid.transform.GetChild(0);
		bob.GetComponent<SendPizzaRequest>().Send();
		Assert.True(bob.Find("button_send_gift/sprite_gift_sent").gameObject.activeSelf);
		Assert.False(bob.Find("button_send_gift").GetComponent<Button>().interactable);
		Assert.Equal(1L, Metric("send_pizza")["recipient_count"]);

		// Bob, hurt, opens his inbox and eats the pizza.
		SignIn("101");
		// Damage before opening the inbox, so eating the pizza has something to restore.
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("bottles", 10));
		InboxScreen inbox = MakeInboxScreen(root.GetComponent<Inbox>());
		inbox.m_PizzaScreen = new GameObject("panel_pizza");
		inbox.m_PizzaScreen.SetActive(false);
		inbox.gameObject.SetActive(true);
		Transform pizza = Assert.Single(Rows(inbox));
		Assert.Equal("message_pizza", pizza.name);
		Press(pizza);
		Assert.True(inbox.m_PizzaScreen.activeSelf);
		// The pizza was consumed: health reads 24 and Bob's request is gone from the graph.
		Assert.Equal(24L, ((Dictionary<string, object>)((Dictionary<string, object>)Player.UserData["crew"])["bottles"])["health"]);
		Assert.Empty(Requests("101"));
	}

	[Fact]
	public void FriendsStandOnTheirLevelsMarkersAndTheirPizzaButtonsWork()
	{
		SeedFriends();
		Boot();
		MapController map = MakeMap();
		SignIn("100");

		// Markers sit on the objective of each friend's level: Bob on level 2, Dan on level 1.
		MapMarker bob = map.transform.Find("Map001(Clone)/Objectives/MapObjective2/marker").GetComponent<MapMarker>();
		MapMarker dan = map.transform.Find("Map001(Clone)/Objectives/MapObjective1/marker").GetComponent<MapMarker>();
		Assert.True(bob.hasFriend && bob.InfoBubble.FriendPanel.activeSelf);
		Assert.Same(PelvivioFacebook.FindFriend("101").ProfileTexture, bob.InfoBubble.FriendImage.texture);
		Assert.Same(PelvivioFacebook.FindFriend("103").ProfileTexture, dan.InfoBubble.FriendImage.texture);

		// A second refresh leaves one handler on each button.
		Pelvivio.Messaging.SendMessage("OnFriendDataRefreshed", null);
		// With a handler left over from the first refresh, a click would act twice and the
		// single-request checks below would fail.
		bob.InfoBubble.FriendButton.onClick.Invoke();
		Assert.True(bob.InfoBubble.PizzaPanel.activeSelf);
		bob.InfoBubble.SendPizzaButton.onClick.Invoke();
		Assert.False(bob.InfoBubble.PizzaPanel.activeSelf);
		// Sending from the map gives Bob one request, carrying consumePizza.
		Assert.Equal("consumePizza", Action(Assert.Single(Requests("101"))));
		Assert.Equal(1L, Metric("send_pizza")["recipient_count"]);

		dan.InfoBubble.FriendButton.onClick.Invoke();
		dan.InfoBubble.RequestPizzaButton.onClick.Invoke();
		Assert.Equal("requestPizza", Action(Assert.Single(Requests("103"))));
		// Asking from the map is counted under its own metric name.
		Assert.Equal(1L, Metric("request_pizza_map")["recipient_count"]);
	}

	[Fact]
	public void AGateKeyRequestIsAnsweredFromTheFriendsInbox()
	{
		GameObject root = Boot();
		SignIn("100");
		InboxScreen screen = MakeInboxScreen(root.GetComponent<Inbox>());

		// Level index 3 is taken as the current level, and its gate is checked at the end.
		Player.CurrentLevel = Configure.Levels[3];
		new GameObject("button_ask_friends").AddComponent<RequestGateKeyRequest>().Send();
		Dictionary<string, object> asked = Metric("request_key");
		// The request goes to two recipients, and the metric's data value is 1.
		Assert.Equal(2L, asked["recipient_count"]);
		Assert.Equal(1L, asked["data"]);

		SignIn("101");
		screen.gameObject.SetActive(true);
		Transform request = Assert.Single(Rows(screen));
		Assert.Equal("message_gate_request", request.name);
		Assert.Equal("Ann Lee", Text(request));
		// Answering sends Ann the key and removes Bob's request.
		Press(request);
		screen.gameObject.SetActive(false);
		Assert.Empty(Requests("101"));
		Assert.Equal(1L, Metric("send_key")["data"]);

		SignIn("100");
		screen.gameObject.SetActive(true);
		Transform key = Assert.Single(Rows(screen));
		Assert.Equal("message_gate", key.name);
		Assert.Equal("Bob Kay", Text(key));
		Press(key);
		// After Ann opens the key message, Bob is recorded as its giver for that gate.
		Assert.Equal(new[] { "101" }, Player.GetKeysForGate(Configure.LevelNumberToGateInfo[3]));
		Assert.Empty(Requests("100"));
	}

	[Fact]
	public void InboxListsTheServersMessagesThenThisGamesValidRequests()
	{
		File.WriteAllText(GraphPath, @"{""app_id"": ""1"", ""users"": [{""id"": ""100"", ""name"": ""Ann Lee"", ""friends"": [""101""]},
			{""id"": ""101"", ""name"": ""Bob Kay"", ""installed"": true}]}");
		GameObject root = Boot();
		SignIn("101");
		RequestPizzaRequest ask = new GameObject("button_ask_pizza").AddComponent<RequestPizzaRequest>();
		ask.Send();
		// The second ask leaves no second pizza request for Ann by the time of the poll.
		ask.Send();
		Assert.Equal(1L, Metric("request_pizza")["recipient_count"]);
		// Beside Bob's two requests: one of another game, one that is no payload of this game.
		JsonNode graph = JsonNode.Parse(File.ReadAllText(GraphPath));
		JsonArray requests = graph["apprequests"].AsArray();
		string first = (string)requests[0]["id"];
		JsonNode other_game = requests[0].DeepClone();
		// A copy from another application; it must stay in the graph and never be listed.
		other_game["id"] = "1_100";
		other_game["application"]["id"] = "2";
		JsonNode broken = requests[0].DeepClone();
		broken["id"] = "2_100";
		// A copy whose data the game's decoder does not accept.
		broken["data"] = "bm90IGEgcGF5bG9hZA==";
		requests.Add(other_game);
		requests.Add(broken);
		File.WriteAllText(GraphPath, graph.ToJsonString());

		SignIn("100");
		// A server-side message from Bob, placed directly in the player's data; it must list
		// before the graph requests.
		Player.UserData["social_messages"] = new Dictionary<string, object> { { "m1", new Dictionary<string, object> {
			{ "sender", "101" }, { "actions", "[{\"action\":\"requestGateKey\",\"args\":{\"gate_id\":1}}]" } } } };
		Inbox inbox = root.GetComponent<Inbox>();
		InboxScreen screen = MakeInboxScreen(inbox);
		// The next poll, within a minute.
		FrameLoop.Run(60 * 30);
		// The badge counts the server message and the one valid pizza request.
		Assert.Equal("2", Text(inbox.m_HasMessagesIndicator.transform, "badge_amount_text"));
		// After the poll only the first request and the other game's request remain for Ann: the
		// undecodable one has been removed.
		Assert.Equal(new[] { first, "1_100" }, Requests("100").ConvertAll(request => (string)request["id"]));

		screen.gameObject.SetActive(true);
		List<Transform> rows = Rows(screen);
		Assert.Equal(new[] { "message_gate", "message_pizza_request" }, rows.ConvertAll(row => row.name));
		Assert.Equal("Bob Kay", Text(rows[0]));
		Press(rows[0]);
		Assert.Equal(new[] { "101" }, Player.GetKeysForGate(Configure.LevelNumberToGateInfo[3]));
		// Answering the server message removes it from social_messages.
		Assert.Empty((Dictionary<string, object>)Player.UserData["social_messages"]);
		Press(rows[1]);
		// Answering Bob's ask sends him one consumePizza request and deletes the ask, leaving the
		// other game's request untouched.
		Assert.Equal("consumePizza", Action(Assert.Single(Requests("101"))));
		Assert.Equal(new[] { "1_100" }, Requests("100").ConvertAll(request => (string)request["id"]));
	}
}
