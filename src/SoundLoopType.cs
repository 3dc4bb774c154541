using UnityEngine;
using Pelvivio;

/// <summary>
/// Loop mode passed to AudioController.PlaySound; the map spawner passes Once for both gate sounds.
/// </summary>
public enum SoundLoopType
{
	Once,
	Looped,
	OnceUnique,
	LoopedUnique,
}
