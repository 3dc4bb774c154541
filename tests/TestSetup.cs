using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test class: a fresh scene and an empty persistent data folder for each test.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath;

	protected GameTest()
	{
		FrameLoop.Reset();
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
	}

	public virtual void Dispose()
	{
		FrameLoop.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
