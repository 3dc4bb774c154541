/*
 * Victory screen callbacks: a money whoosh sound, and an OK button that plays a touch sound and
 * sends victory_screen_done.
 */
using UnityEngine;

public class VictoryScreen : MonoBehaviour
{
	public void MoneyWhoosh()
	{
		AudioController.PlaySound("victory_money_whoosh", SoundLoopType.Once, 1.0f);
	}

	public void OkButton()
	{
		SoundPlayer.Play("1percent_gui_bar_general_touch", SoundLoopType.Once, 1.0f);
		Pelvivio.Messaging.SendMessage("victory_screen_done");
	}
}
