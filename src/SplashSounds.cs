/*
 * Plays a named sound when each public method is called; OnPressStart also sends
 * activate_intro_narrative when Player.CheckSetTriggerOnce("intro_narrative") returns true, and
 * activate_state_map otherwise.
 */
using UnityEngine;

public class SplashSounds : MonoBehaviour
{
    public void _OnRumbleLogoAnim()
    {
        AudioController.PlaySound("start_screen_rumble_button_anim", SoundLoopType.Once, 1.0f);
    }

    public void _OnStartButtonAnim()
    {
        AudioController.PlaySound("start_screen_start_button_anim", SoundLoopType.Once, 1.0f);
    }
    
    public void OnPressStart()
    {
        AudioController.PlaySound("start_button_pressed", SoundLoopType.Once, 1.0f);

		if( Player.CheckSetTriggerOnce("intro_narrative") )
		{
			Pelvivio.Messaging.SendMessage("activate_intro_narrative", null);
		}
		else
		{
			Pelvivio.Messaging.SendMessage("activate_state_map", null);
		}
    }
}
