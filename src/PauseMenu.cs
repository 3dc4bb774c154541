/*
 * Pauses the game while this menu is active. Enabling stops time, plays a sound and sends
 * "GamePaused"; disabling sets the time scale back to 1, not to any earlier value, and sends
 * "GameUnPaused". Quit and restart send the messages that activate the map or brawl state.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	public PauseMenu() : base() { }

	void OnEnable()
	{
		Time.timeScale = 0f;
        AudioController.PlaySound("1percent_bar_show_mess_end_turn", SoundLoopType.Once);
		Pelvivio.Messaging.SendMessage("GamePaused");
	}

	void OnDisable()
	{
		Time.timeScale = 1f;
        AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once);
		Pelvivio.Messaging.SendMessage("GameUnPaused");
	}

	public void OnPressQuit()
	{
		AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once);
		Pelvivio.Messaging.SendMessage("activate_state_map");
	}

	public void OnPressRestart()
	{
        AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once);
		Pelvivio.Messaging.SendMessage("activate_state_brawl3d");
	}
}
