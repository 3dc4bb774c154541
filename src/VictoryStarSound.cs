/*
 * Plays the sound for star one, two or three, each once at full volume.
 */
using UnityEngine;

public class VictoryStarSound : MonoBehaviour
{
	void PlayStar1()
	{
		AudioController.PlaySound("1percent_level_stars_01", SoundLoopType.Once, 1.0f);
	}

	void PlayStar2()
	{
		AudioController.PlaySound("1percent_level_stars_02", SoundLoopType.Once, 1.0f);
	}

	void PlayStar3()
	{
		AudioController.PlaySound("1percent_level_stars_03", SoundLoopType.Once, 1.0f);
	}
}
