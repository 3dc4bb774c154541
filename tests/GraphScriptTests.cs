/*
 * Runs graph templates through GraphScriptComponent and Processor, then checks what the graphs
 * send, change or record. The constructor points UNITY_RESOURCES_PATH at the GraphScript folder
 * beside this source file. Dispose deregisters every handler that Listen registered and then
 * restores the earlier value, so neither the resource root nor the handlers outlive a test. Listen
 * hands back a list that fills as the message is sent, and Place builds a component the way a
 * scene does. Time moves only through FrameLoop: each test either lets the component update itself
 * or calls Tick after each step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Pelvivio;
using Pelvivio.Advertising;
using Pelvivio.GraphScript;
using Pelvivio.JSON;
using UnityEngine;
using Xunit;

// Graphs run from the test templates in tests/GraphScript/graphs (the Resources root for these tests).
public class GraphScriptTests : GameTest
{
	/// <summary>
	/// Field initializers run before the constructor body overwrites the variable, so this holds
	/// the process's own value (possibly null) for Dispose to put back.
	/// </summary>
	readonly string m_ResourcesPath = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
	/// <summary>
	/// Each handler that Listen registered, paired with its message name, so that Dispose can
	/// remove it. Left registered, it would keep filling this test's list during later tests.
	/// </summary>
	readonly List<KeyValuePair<string, Messaging.MessageHandler>> m_Handlers = new List<KeyValuePair<string, Messaging.MessageHandler>>();

	public GraphScriptTests()
	{
		// Resources.Load then reads graph templates from tests/GraphScript, whatever the working
		// directory.
		Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(SourceFolder(), "GraphScript"));
	}

	public override void Dispose()
	{
		// Handlers are removed before base Dispose runs, so nothing torn down there can reach
		// these lists.
		foreach (KeyValuePair<string, Messaging.MessageHandler> pair in m_Handlers)
			Messaging.DeRegisterMessage(pair.Key, pair.Value);
		Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_ResourcesPath);
		base.Dispose();
	}

	/// <summary>
	/// CallerFilePath gives the path of the calling source file, so the folder is found without a
	/// working directory or a setting.
	/// </summary>
	static string SourceFolder([CallerFilePath] string file = "")
	{
		return Path.GetDirectoryName(file);
	}

	// The arguments of every send of the message, in order.
	List<Dictionary<string, Messaging.MessageData>> Listen(string message)
	{
		List<Dictionary<string, Messaging.MessageData>> received = new List<Dictionary<string, Messaging.MessageData>>();
		// Each send appends its argument dictionary, so index 0 is the first send and Count is the
		// number of sends.
		Messaging.MessageHandler handler = args => received.Add(args);
		Messaging.RegisterMessage(message, handler);
		m_Handlers.Add(new KeyValuePair<string, Messaging.MessageHandler>(message, handler));
		return received;
	}

	// As a scene holds it: the component's fields are set before the object wakes.
	static GraphScriptComponent Place(GameObject go, string template, Action<GraphScriptComponent> setup = null)
	{
		// While the object is inactive, AddComponent does not wake the component. The template and
		// the setup's fields are therefore in place before Awake and OnEnable run at
		// SetActive(true) below.
		go.SetActive(false);
		GraphScriptComponent graph = go.AddComponent<GraphScriptComponent>();
		graph.GraphScript = Resources.Load<GraphTemplate>(template);
		if (setup != null)
			setup(graph);
		go.SetActive(true);
		return graph;
	}

	[Fact]
	public void ComponentRunsItsGraphEachFrameUntilNothingIsOpen()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("gs_run");
		GraphScriptComponent graph = Place(new GameObject("runner"), "graphs/gs_run");

		// The timer takes its 0.2 s from a variable (its own field says 5 s), then a yield waits a frame.
		FrameLoop.Run(5);
		// At 30 frames a second, five frames are about 0.17 s, short of the 0.2 s timer, so
		// nothing has been sent yet.
		Assert.Empty(sent);
		Assert.True(FrameLoop.RunUntil(() => sent.Count > 0, 10));
		Assert.True(Time.time >= 0.2f);
		Assert.Equal("hello", sent[0]["greeting"].String);
		// Unity's == reports a destroyed object as null, so this checks that the component
		// destroyed itself once its graph had nothing open.
		Assert.True(graph == null);
	}

	[Fact]
	public void ManualUpdateGraphRunsOnlyOnTick()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("gs_run");
		GraphScriptComponent graph = Place(new GameObject("enemy"), "graphs/gs_run", c => c.ManualUpdate = true);

		// Twenty frames without Tick send nothing, because with ManualUpdate set the frame loop
		// does not run the graph.
		FrameLoop.Run(20);
		Assert.Empty(sent);
		// One Tick after each frame, stopping as soon as the graph completes or after 20 frames.
		for (int frame = 0; frame < 20 && !graph.IsComplete(); frame++)
		{
			FrameLoop.Step();
			graph.Tick();
		}
		Assert.Single(sent);
		Assert.True(graph.IsComplete());
		// Unlike the self-updating component above, a manually updated one stays on its object
		// after it completes.
		Assert.False(graph == null);
	}

	[Fact]
	public void ProcessorRecordsTheIdsOfFiredOutputAndReturnNodes()
	{
		Processor processor = new Processor("gs_run", null, Resources.Load<GraphTemplate>("graphs/gs_run"));
		for (int frame = 0; frame < 20 && !processor.IsComplete(); frame++)
		{
			FrameLoop.Step();
			processor.Tick();
		}
		// The recorded ids are the hash codes of the node names. Both sides are hashed in the same
		// process, so the comparison holds even where string hashing differs between runs.
		Assert.Equal(new[] { "sent".GetHashCode() }, processor.OutputNodesFired);
		Assert.Equal(new[] { "finished".GetHashCode() }, processor.ReturnNodesFired);
	}

	[Fact]
	public void TemplateNumbersReadTheSameUnderACommaLocale()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma and groups thousands with a dot. A template number
		// read with the current culture would come out wrong: "0.2" would read as 2, a timer that
		// outlasts the 20 frames below (about 0.67 s).
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			// The timer's 0.2 s, under its own name so that the graph is read here.
			Processor processor = new Processor("gs_run_de", null, Resources.Load<GraphTemplate>("graphs/gs_run"));
			for (int frame = 0; frame < 20 && !processor.IsComplete(); frame++)
			{
				FrameLoop.Step();
				processor.Tick();
			}
			Assert.True(processor.IsComplete());
		}
		finally
		{
			// Restored in finally so that a failed assertion cannot leave the German culture to
			// later tests.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void MessageNamedForAStartPinWakesTheObjectAndStartsTheGraphThere()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("went_home");
		GameObject door = new GameObject("door");
		GraphScriptComponent graph = Place(door, "graphs/gs_start", c =>
		{
			c.WakeObjectOnStartNode = true;
			c.StartNodeToMessagesPairs = new[] { new GraphScriptComponent.StartNodeToMessagesPair { StartNode = "Go_Home", Messages = "local::go_home" } };
		});
		// Two frames pass with the start pin unfired: nothing is sent and the component stays
		// disabled.
		FrameLoop.Run(2);
		Assert.Empty(sent);
		Assert.False(graph.enabled);

		door.SetActive(false);
		// The message reaches the component while its object is inactive, and
		// WakeObjectOnStartNode reactivates the object.
		Messaging.SendMessage(door.CreateNamespacedMessage("local::go_home"));
		Assert.True(door.activeSelf);
		FrameLoop.Step();
		Assert.Single(sent);
		// Once done, the component disables itself again, but it stays on the door and is not
		// destroyed.
		Assert.False(graph.enabled);
		Assert.False(graph == null);
	}

	[Fact]
	public void FireStartTakesThePinNameWithUnderscores()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("went_home");
		Processor processor = new Processor("gs_start", null, Resources.Load<GraphTemplate>("graphs/gs_start"));

		// A name with a space matches no pin, so nothing opens and the processor still reports
		// complete.
		processor.FireStart("Go Home");
		Assert.True(processor.IsComplete());
		// The pin name with its underscore starts the graph, and one Tick sends the message once.
		processor.FireStart("Go_Home");
		processor.Tick();
		Assert.Single(sent);
	}

	[Fact]
	public void SetGraphScriptSwapsTheRunningGraph()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("gs_run");
		GameObject go = new GameObject("swapper");
		Place(go, "graphs/gs_swap");

		// The test waits up to 30 frames for the swapped-in graph's message. Afterwards it has
		// been sent exactly once and no GraphScriptComponent remains on the object.
		Assert.True(FrameLoop.RunUntil(() => sent.Count > 0, 30));
		Assert.Single(sent);
		Assert.Null(go.GetComponent<GraphScriptComponent>());
	}

	[Fact]
	public void ExternalVariableSetFromOutsideIsReadByTheGraph()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("ext_read");
		// ExternalVariables is set in the setup, before the object wakes, so the graph can read
		// "target" on its first frame.
		Place(new GameObject("reader"), "graphs/gs_ext_vars", c => c.ExternalVariables = new[] { new Processor.ExternalVariable("target", "world") });

		FrameLoop.Step();
		Assert.Equal("world", sent[0]["target"].String);
	}

	[Fact]
	public void ExternalGraphRunsASubGraphAndRoutesItsOutputsBackByName()
	{
		List<Dictionary<string, Messaging.MessageData>> progress = Listen("sub_progress");
		List<Dictionary<string, Messaging.MessageData>> done = Listen("sub_done");
		// Its second start pin links four more inputs and Begin again: five slots, the last one reused.
		Place(new GameObject("caller"), "graphs/gs_ext_parent");

		// The first frame brings the sub-graph's progress but not yet done; the second frame
		// brings done with its count.
		FrameLoop.Step();
		Assert.Single(progress);
		Assert.Empty(done);
		FrameLoop.Step();
		Assert.Equal(15, done[0]["count"].Int);
	}

	[Fact]
	public void OutputPinTheNodeLacksIsLeftOutAndTheGraphRuns()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("stale_pin");
		// The template links a pin that its node does not have; the graph still loads and sends
		// its message on the first frame.
		Place(new GameObject("old_graph"), "graphs/gs_stale_pin");

		FrameLoop.Step();
		Assert.Single(sent);
	}

	[Fact]
	public void ListCompareAndMathsNodesPassTheirResultsOn()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("lists");
		Place(new GameObject("lists"), "graphs/gs_lists");

		// [] + 3 + 4, summed by Foreach, counted, checked; 3 removed, 4 popped, the rest is empty.
		FrameLoop.Step();
		Assert.Equal(7, sent[0]["sum"].Int);
		Assert.Equal(2, sent[0]["count"].Int);
		Assert.Equal(4, sent[0]["item"].Int);
	}

	[Fact]
	public void SendMessageScopesLocalAndParentMessagesToTheirObjects()
	{
		GameObject parent = new GameObject("parent");
		GameObject child = new GameObject("child");
		child.transform.SetParent(parent.transform);
		List<Dictionary<string, Messaging.MessageData>> global = Listen("ping");
		// CreateNamespacedMessage gives the per-object name of "local::ping". Listening under the
		// child's name and the parent's name tells the two scopes apart from the plain "ping".
		List<Dictionary<string, Messaging.MessageData>> local = Listen(child.CreateNamespacedMessage("local::ping"));
		List<Dictionary<string, Messaging.MessageData>> up = Listen(parent.CreateNamespacedMessage("local::ping"));
		Place(child, "graphs/gs_send");

		FrameLoop.Step();
		Assert.Single(local);
		Assert.Single(up);
		Assert.Empty(global);
	}

	[Fact]
	public void GameDataNodesReadConfigureAndPlayer()
	{
		// The config is cleared and reloaded from this JSON, so the data nodes read a known crew
		// member and a known item.
		Configure.ClearConfig();
		Configure.initConfig((Dictionary<string, object>)Json.Deserialize(@"{""RedballCrewPlayer"": [{""name"": ""knuckles"", ""health"": 30,
			""attack_damage"": 8, ""el_attack_damage"": 0, ""attack_displacement"": 1, ""attack_chain"": 0, ""move_range"": 3, ""attack_range"": 1,
			""move_layout"": 4, ""attack_layout"": 4}], ""RedballCrewEnemy"": [], ""RedballGlobal"": [{""health_regen_amount"": 1,
			""health_regen_time"": 60, ""currency_generators"": [], ""item_unlocks"": [], ""crew_unlocks"": [], ""gates"": []}],
			""RedballItem"": [{""name"": ""health_small"", ""health"": 10, ""defense"": 0, ""attack"": 0, ""is_gear"": false}],
			""RedballLevel"": [], ""RedballProduct"": [], ""RedballPremiumProduct"": []}"));
		// The user file holds three small health packs and one crew member. Player is set up after
		// it is written, and the graph's item_count and lists report those entries.
		PelvivioFileHelpers.SaveDictionaryToDisk("user.dat", (Dictionary<string, object>)Json.Deserialize(@"{""grind"": 0, ""premium"": 0,
			""score"": {}, ""items"": {""health_small"": 3}, ""crew"": {""knuckles"": {""health"": 30, ""last_update"": ""2015-01-01T00:00:00""}}}"));
		Player.initUserNoConnection(null);
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("data");
		Place(new GameObject("data"), "graphs/gs_data");

		FrameLoop.Step();
		Assert.Equal("knuckles_title", sent[0]["crew_title"].String);
		Assert.Equal("health_small_description", sent[0]["item_description"].String);
		// crew_list and item_list arrive as object arrays in the message's Object value.
		Assert.Contains("knuckles", (object[])sent[0]["crew_list"].Object);
		Assert.Equal(3, sent[0]["item_count"].Int);
		Assert.Equal(new object[] { "health_small" }, (object[])sent[0]["item_list"].Object);
	}

	[Fact]
	public void ObjectNodesFindAndChangeChildObjects()
	{
		GameObject root = new GameObject("root");
		root.transform.position = new Vector3(10, 0, 0);
		GameObject arm = new GameObject("arm");
		arm.transform.SetParent(root.transform);
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("objects");
		Place(root, "graphs/gs_objects");

		// Placed at (1, 2, 3), then attached to the root at (10, 0, 0): it stays where it was put.
		FrameLoop.Step();
		Assert.Equal(new Vector3(1, 2, 3), arm.transform.position);
		Assert.Equal(new Vector3(2, 2, 2), arm.transform.localScale);
		Assert.False(arm.activeSelf);
		Assert.Equal("arm", sent[0]["name"].String);
	}

	[Fact]
	public void SpawnInstantiatesThePrefabUnderItsNameForTheNextNode()
	{
		GameObject crate = new GameObject("crate");
		// The prefab is registered under units/crate for the graph's spawn node, and finally
		// clears it so that no later test spawns it.
		Resources.SetPrefab("units/crate", crate);
		try
		{
			Place(new GameObject("spawner"), "graphs/gs_spawn");
			FrameLoop.Step();
		}
		finally
		{
			Resources.SetPrefab("units/crate", null);
		}
		// The prefab object is destroyed at once, so GameObject.Find can only return the spawned
		// copy, which carries the plain name "crate".
		UnityEngine.Object.DestroyImmediate(crate);
		Assert.Equal(new Vector3(4, 0, 5), GameObject.Find("crate").transform.position);
	}

	[Fact]
	public void DespawnDestroysAComponentAVariableHolds()
	{
		GameObject crate = new GameObject("crate");
		BoxCollider collider = crate.AddComponent<BoxCollider>();
		// Through the external variable, the graph is given the collider itself rather than its
		// object.
		Place(new GameObject("despawner"), "graphs/gs_despawn", c => c.ExternalVariables = new[] { new Processor.ExternalVariable("target", collider) });

		FrameLoop.Step();
		Assert.Null(crate.GetComponent<BoxCollider>());
		// Only the component goes; Unity's == against null stays false because the object
		// survives.
		Assert.False(crate == null);
	}

	[Fact]
	public void AdvertNodesAskTheAdManagerAndRouteAFailedAdvert()
	{
		List<Dictionary<string, Messaging.MessageData>> sent = Listen("ad_failed");
		AdManagerInterface ads = AdManager.instance;
		// A new manager replaces AdManager.instance for the graph, and finally puts the earlier
		// one back even when the test fails.
		AdManager.instance = new Pelvivio.Advertising.NativeX.AdManager();
		try
		{
			Place(new GameObject("ads"), "graphs/gs_ads");
			FrameLoop.Step();
		}
		finally
		{
			AdManager.instance = ads;
		}
		// The advert reaches ad_failed as the message's Object value.
		Advert ad = (Advert)sent[0]["ad"].Object;
		Assert.Equal(EStatus.Failure, ad.Status);
	}
}
