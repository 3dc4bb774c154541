using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test class: a fresh scene and an empty persistent data folder for each test, as a new process
/// would have them.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath;
	protected Backend.Server Server;

	protected GameTest()
	{
		FrameLoop.Reset();
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
		foreach (string setting in new[] { "UNITY_HOST_MAP", "FB_SOCIAL_GRAPH", "FB_USER" })
		{
			Environment.SetEnvironmentVariable(setting, null);
		}
		Fresh();
	}

	// The game's statics that a new process starts without.
	static void Fresh()
	{
		Configure.ClearConfig();
		Unibiller.ResetForTest();
		FB.ResetForTest();
		Pelvivio.Advertising.AdManager.instance = new Pelvivio.Advertising.Dummy.AdManager();
		ClearStatic(typeof(PelvivioGUIText), "ms_Localisation");
		ClearStatic(typeof(PelvivioMetrics), "m_MetricPostQueue");
		ClearStatic(typeof(PelvivioBackend), "m_Requests");
		ClearStatic(typeof(Player), "m_Crew");
		typeof(Player).GetField("m_CurrentLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (System.Collections.Generic.List<Unit> list in BrawlScene.units.Concat(BrawlScene.knocked_out_units))
		{
			list.Clear();
		}
		BrawlScene.units_to_revive.Clear();
		Brawl.UnitIsAttacking = false;
		PelvivioCamera.CameraStack.Clear();
		SoundPlayer.initialized = false;
		Input.ResetState();
		// No friends and no reachability check under way.
		foreach (string field in new[] { "m_FriendsData", "m_UserData", "m_TestConnection" })
		{
			typeof(PelvivioFacebook).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
	}

	// Quits, then starts again as a new process would, on the same data folder (and the server's store in it).
	protected void Restart()
	{
		Quit();
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
		Fresh();
		Boot();
	}

	// Quitting sends OnApplicationQuit and OnDestroy, so the components deregister what they registered.
	void Quit()
	{
		FrameLoop.Quit();
		FrameLoop.Reset();
		if (Server != null)
		{
			Server.Stop();
		}
		// Static registries that a new process would start without.
		ClearStatic(typeof(PelvivioGUIText), "ms_KeyToValueBindings");
		ClearStatic(typeof(Pelvivio.Messaging), "ms_Handlers");
	}

	/// <summary>The object at the path under the parent (made where missing), with the components added, as a
	/// scene or prefab would hold it.</summary>
	protected static GameObject Go(string path, GameObject parent, params Type[] components)
	{
		GameObject go = null;
		foreach (string name in path.Split('/'))
		{
			Transform found = parent == null ? null : parent.transform.Find(name);
			go = found != null ? found.gameObject : new GameObject(name);
			go.transform.SetParent(parent == null ? null : parent.transform, false);
			parent = go;
		}
		foreach (Type type in components)
		{
			go.AddComponent(type);
		}
		return go;
	}

	/// <summary>
	/// The start as the host program does it: the server stand-in, the root object with the game's services, and
	/// frames until the session and the first replies are in.
	/// </summary>
	protected GameObject Boot()
	{
		Server = Program.StartServer();
		GameObject root = Program.CreateRoot();
		Assert.True(RunUntilServed(() => Server.Calls.Exists(call => call.Contains("getUser"))));
		return root;
	}

	/// <summary>Frames until the condition holds and the backend client's queue is empty.</summary>
	protected static bool RunUntilServed(Func<bool> done, int maxFrames = 3000)
	{
		IList requests = (IList)typeof(PelvivioBackend).GetField("m_Requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		return FrameLoop.RunUntil(() => done() && requests.Count == 0, maxFrames);
	}

	public virtual void Dispose()
	{
		Quit();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}

	static void ClearStatic(Type type, string field)
	{
		object value = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		if (value is IList)
		{
			((IList)value).Clear();
		}
		else if (value is IDictionary)
		{
			((IDictionary)value).Clear();
		}
	}
}
