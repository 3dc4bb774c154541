/*
 * Adds three brawl flags and a movement offset to TutorialState's data.
 */
using UnityEngine;

public class BrawlTutorialState : TutorialState
{
    public bool BrawlBlockAiUpdate;
    public bool BrawlPointAtPlayer;
    public bool BrawlPointAtMovementOffset;
    public Vector3 BrawlPlayerMovementOffset;
}
