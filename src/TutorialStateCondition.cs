using Pelvivio.XmlUtils;
using UnityEngine;
using Pelvivio;


/// <summary>
/// Values are numbered from 0 in declared order. Inserting or reordering entries shifts every later
/// value wherever they are stored or compared as integers.
/// </summary>
public enum TutorialStateCondition
{
	// This is a gameplay condition that will wait for the player to tap the screen anywhere
	// This condition will never be satisfied if the player cannot tap the screen, i.e. if the 
	// player has GUI visible or if they are in a different game state. Use the _ANYWHERE condition
	// to escape such conditions.
	BrawlClickAnywhere,

	// This is a gameplay condition that will wait for the player to tap on the own player GameObject
	BrawlSelectPlayer,

	// This is a gameplay condition that will wait for the player to move
	BrawlPlayerMoveToOffset,

	// This is a gameplay condition that will wait for any enemy to start their attack animation
	BrawlEnemyAttack,

	// This is a gameplay condition that will wait for the player to start by own attack animation
	BrawlPlayerAttack,

	// This is a gameplay condition that will wait for the player to (any player, enemy or self) hit react. They will be hit by someone/something else.
	BrawlAnyHitreact,

	// This is a map condition that will wait for the player to tap anywhere (not on a marker)
	MapClickAnywhere,

	ConfigClickAnywhere,
}
