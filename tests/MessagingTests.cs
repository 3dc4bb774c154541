using System.Collections.Generic;
using Pelvivio;
using UnityEngine;
using Xunit;

public class MessagingTests : GameTest
{
	[Fact]
	public void CommitConfirmScreenFollowsTheOnCommitTurnArgument()
	{
		GameObject screen = new GameObject("commit_confirm");
		screen.AddComponent<CommitConfirmScreen>();
		Assert.False(screen.activeSelf);

		Messaging.SendMessage("OnCommitTurn", new { player = 1 });
		Assert.True(screen.activeSelf);

		Messaging.SendMessage("OnCommitTurn", new Dictionary<string, Messaging.MessageData> { { "player", new Messaging.MessageData(0) } });
		Assert.False(screen.activeSelf);
	}

	[Fact]
	public void HandlerRemovedDuringASendIsNotCalled()
	{
		GameObject screen = new GameObject("commit_confirm");
		screen.SetActive(false);
		// Registered before the screen's handler: it destroys the screen component, whose OnDestroy
		// deregisters; the screen's handler, next in the same send, must not run (it would show the object).
		Messaging.MessageHandler destroyScreen = delegate { Object.DestroyImmediate(screen.GetComponent<CommitConfirmScreen>()); };
		Messaging.RegisterMessage("OnCommitTurn", destroyScreen);
		screen.AddComponent<CommitConfirmScreen>();
		screen.SetActive(true);
		Assert.False(screen.activeSelf);

		Messaging.SendMessage("OnCommitTurn", new { player = 1 });

		Assert.False(screen.activeSelf);
		Messaging.DeRegisterMessage("OnCommitTurn", destroyScreen);
		Assert.False(Messaging.IsRegistered("OnCommitTurn", destroyScreen));
	}
}
