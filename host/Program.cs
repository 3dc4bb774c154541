// The start: does what Unity does for the first scene and no more. It points the settings at this machine, starts
// the game server stand-in, creates the root GameObject with the service components that the game's code expects,
// runs the frame loop for the number of frames given on the command line (default 300, at 30 frames a second), then
// quits so that OnApplicationQuit and OnDestroy run.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	static void SetDefault(string name, string value)
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
		{
			Environment.SetEnvironmentVariable(name, value);
		}
	}

	/// <summary>Points the settings at this machine and starts the game server stand-in, its users kept in the data
	/// folder.</summary>
	public static Backend.Server StartServer()
	{
		string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
		SetDefault("UNITY_RESOURCES_PATH", resources);
		string data = Application.persistentDataPath;

		// The social graph of the Facebook stand-in lives beside the save files, as requests are written into it.
		string graph = Path.Combine(data, "social-graph.json");
		if (!File.Exists(graph))
		{
			File.Copy(Path.Combine(AppContext.BaseDirectory, "social-graph.json"), graph);
		}
		SetDefault("FB_SOCIAL_GRAPH", graph);
		SetDefault("FB_USER", "100");

		Backend.Server server = new Backend.Server(
			PelvivioFileHelpers.LoadDictionaryFromDisk(Path.Combine(resources, "config.dat.bytes"), true, true),
			PelvivioFileHelpers.LoadDictionaryFromDisk(Path.Combine(resources, "user.dat.bytes"), true, true));
		int port = server.Start(0, Path.Combine(data, "server"));
		string address = "127.0.0.1:" + port;
		SetDefault("UNITY_HOST_MAP", "backend.example=" + address + ";payments.example=" + address +
			";metrics-backend.example=" + address + ";www.facebook.com=" + address);
		return server;
	}

	/// <summary>The first scene's root object, inactive while its inspector fields are set, as a scene loads it.</summary>
	public static GameObject CreateRoot()
	{
		GameObject root = new GameObject("Startup");
		root.SetActive(false);
		root.AddComponent<PelvivioBackendProcessor>().m_Game = "REDBALL";
		// Before Startup: its Awake sends OnConfigurationComplete for the config on disk, which Unibill listens for.
		root.AddComponent<PelvivioUnibill>().m_PackageName = "com.bravaza.game";
		root.AddComponent<Startup>();
		root.AddComponent<PelvivioMetrics>();
		root.AddComponent<PelvivioFacebook>();
		root.AddComponent<PelvivioNotifications>();
		root.AddComponent<Inbox>();
		root.AddComponent<UnitySocialServices>();
		root.SetActive(true);
		return root;
	}

	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		Backend.Server server = StartServer();
		CreateRoot();

		FrameLoop.RealTime = true;
		for (int frame = 0; frame < frames; ++frame)
		{
			FrameLoop.Step();
		}
		FrameLoop.Quit();
		server.Stop();
		return 0;
	}
}
