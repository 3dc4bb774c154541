using System.IO;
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
	}
}
