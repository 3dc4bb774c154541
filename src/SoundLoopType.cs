using UnityEngine;
using Pelvivio;

/// <summary>
/// Loop mode passed to AudioController.PlaySound.
/// </summary>
public enum SoundLoopType
{
	Once,
	Looped,
	OnceUnique,
	LoopedUnique,
}
