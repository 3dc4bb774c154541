/*
 * Turns game messages into sound. Awake registers a handler for each message name and OnDestroy
 * removes the same pairs. Music and ambience play as sets of looped cues: MixLoops swaps the set,
 * either stopping the old one at once or keeping it in fade_loops while Update crossfades the two
 * by fade_timer. Update also eases a shared music volume toward a target that handlers lower or
 * restore, and while enabled plays an ambient one-shot at random intervals. Character walk loops
 * are tracked on their own by animation name so they can be paused, resumed and stopped, and the
 * mixer lowpass is lowered while a modal is open.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;
using Messaging = Pelvivio.Messaging;
using MessageHandler = Pelvivio.Messaging.MessageHandler;
using MessageData = Pelvivio.Messaging.MessageData;

public class AudioController : MonoBehaviour
{
    /// <summary>
    /// Shared instance. The lowpass helpers read MainMixer through it rather than through this, so
    /// they need a controller that has run Awake.
    /// </summary>
    private static AudioController m_acInstance = null;

    public static AudioController ACInstance
    {
        get { return m_acInstance; }
        set { m_acInstance = value; }
    }

    /// <summary>
    /// Loop set now playing, or null. Update sets each clip's volume from ld.volume times the
    /// shared music volume.
    /// </summary>
    private LoopData[] current_loops;
    /// <summary>
    /// Previous set while a crossfade runs. Update stops its clips and sets this to null once
    /// fade_timer has run out.
    /// </summary>
    private LoopData[] fade_loops;
    /// <summary>
    /// Walk loops keyed by the animation name as received, before normalising, so 'knuckles2' and
    /// 'knuckles' walks are tracked apart.
    /// </summary>
    private Dictionary<string, AudioClip> m_walkLoops;
    /// <summary>
    /// Length of the current crossfade in seconds and the divisor of fade_timer in Update. It is
    /// only set together with a positive fade_timer, so the division never sees zero.
    /// </summary>
    private float fade_time_start;
    private float fade_timer;

    /// <summary>
    /// Level Update eases toward at m_MusicVolumeFadeSpeed per second; going from 1.0 to 0.3 takes
    /// 0.7 / 0.5 = 1.4 s.
    /// </summary>
    float m_MusicVolumeTarget = 1.0f;
    float m_MusicVolumeCurrent = 1.0f;
    float m_MusicVolumeFadeSpeed = 0.5f;

    /// <summary>
    /// -1 means no one-shot is scheduled yet; otherwise seconds until the next one, held at 0 once
    /// reached.
    /// </summary>
    float m_oneshot_sound_timer = -1;
    bool m_oneshot_sound_enabled;
    AudioClip m_oneshot_sound_clip;

    /// <summary>
    /// Cutoff saved when a modal opens and written back when it closes; the value below is the cap
    /// while a modal is open.
    /// </summary>
    float m_musicLowPassPreModal = 22000;
    float m_musicLowPassInModal = 3000;

    public AudioMixer MainMixer;

    /// <summary>
    /// Message name to handler. OnDestroy walks this same dictionary to deregister, so a name added
    /// here is removed there as well.
    /// </summary>
    private Dictionary<string, MessageHandler> AudioMessages;

    /// <summary>
    /// One cue of a loop set: the cue name, its own volume factor, and the clip handle SoundPlayer
    /// returned for it.
    /// </summary>
    private class LoopData
    {
        public string cue;
        public AudioClip clip;
        public float volume = 1f;

        public LoopData(string name, float v) { cue = name; volume = v; }

        public void SetClip(AudioClip c)
        {
            clip = c;
        }
    }

    /// <summary>
    /// Replaces the playing set with new_loops, where null leaves none. A positive fade keeps the
    /// old set for Update to crossfade over fade seconds and starts the new cues at volume 0; zero
    /// or less stops the old set at once and starts each new cue at its own volume.
    /// </summary>
    private void MixLoops(LoopData[] new_loops, float fade)
    {
        if (fade > 0)
        {
            // Any set that was already fading out is stopped here, before the current set takes
            // its place in fade_loops.
            if (fade_loops != null)
            {
                foreach (LoopData ld in fade_loops) SoundPlayer.Stop(ld.clip);
            }
            fade_loops = current_loops;
            fade_time_start = fade;
            fade_timer = fade;
        }
        else if (current_loops != null)
        {
            foreach (LoopData ld in current_loops)
                SoundPlayer.Stop(ld.clip);
        }

        current_loops = new_loops;

        if (current_loops != null)
        {
            foreach (LoopData ld in current_loops)
            {
                // Unique, so that a cue the old set plays as well starts again here as one voice.
                AudioClip c = SoundPlayer.Play(ld.cue, SoundLoopType.LoopedUnique, fade > 0f ? 0f : ld.volume, 0f, 1f, 0);
                // A failed Play leaves clip as it was.
                if (c != null) ld.SetClip(c);
            }
        }
    }

    /// <summary>
    /// Stops every clip of both sets without fading; the arrays themselves are left in place.
    /// </summary>
    private void StopAllLoops()
    {
        if (current_loops != null)
        {
            foreach (LoopData ld in current_loops) SoundPlayer.Stop(ld.clip);
        }
        if (fade_loops != null)
        {
            foreach (LoopData ld in fade_loops) SoundPlayer.Stop(ld.clip);
        }
    }

    /// <summary>
    /// Plays at full volume and then scales the returned clip to volume.
    /// </summary>
    public static AudioClip PlaySound(string name, SoundLoopType type = SoundLoopType.Once, float volume = 1.0f)
    {
        AudioClip result = SoundPlayer.Play(name, type, 1.0f, 0.0f, 1.0f, 0);
        SoundPlayer.AlterVolume(result, volume);
        return result;
    }

    public static void StopSound(AudioClip clip)
    {
        SoundPlayer.Stop(clip);
    }

    // Use this for initialization
    void Awake()
    {
        // Last instance awakened wins. OnDestroy clears it only if it is still this one, so
        // ACInstance is null between scenes if no other controller is present.
        m_acInstance = this;

        // Created before any message can arrive, since the pause handlers and character animations
        // read it.
        m_walkLoops = new Dictionary<string, AudioClip>();

        // Several names share one handler: for example three map to _OnBrawlInteractionClick, and
        // the config selection message plus three overlays map to _OnConfigSelection.
        AudioMessages = new Dictionary<string, MessageHandler>
        {
            { "activate_intro_narrative", _OnActivateIntroNarrative },
            { "EnterConfigState", _OnEnterConfig },
            { "activate_state_config_screen", _OnConfigScreenOpen },
            { "config_screen_close", _OnConfigScreenClose },
            { "AudioUnlock", _OnUnlock },
            { "Chainimation", _OnChainimation },
            { "powerbomb", _OnPowerbomb },
            { "audio_money_counter", _OnMoneyCount },
            { "audio_on_config_selection_changed", _OnConfigSelection },
            { "ShowSettings", _OnBrawlInteractionClick },
            { "audio_on_powerbomb_click", _OnBrawlInteractionClick },
            { "OnHideElement", _OnHideElement },
            { "BigBadaBoom", _OnBigBadaBoom },
            { "CharacterAnimation", _OnCharacterAnimation },
            { "ShowGuide", _OnGuideToggle },
            { "BrawlStartDeploy", _OnStartDeploy },
            { "BrawlTileClicked", _OnTileClicked },
            { "BrawlSelectAttack", _OnTileClicked },
            { "BrawlStartMove", _OnStartMove },
            { "BrawlStartAttack", _OnStartMove },
            { "AudioGenericOpenWindow", _OnGenericOpenWindow },
            { "AudioGenericCloseWindow", _OnGenericCloseWindow },
            { "AudioGenericButtonPress", _OnBrawlInteractionClick },
            { "BrawlUnitClicked", _OnUnitClicked },
            { "BrawlDeploy", _OnDeploy },
            { "OnCommitTurn", _OnCommitTurn },
            { "activate_state_brawl3d", _OnBrawlActivate },
            { "AudioUnlockEverything", _OnBrawlActivate },
            { "CrewSelectOverlay", _OnConfigSelection },
            { "AllySelectOverlay", _OnConfigSelection },
            { "GearSelectOverlay", _OnConfigSelection },
            { "OnTurnChange", _OnTurnChange },
            { "OnEnterStartScreen", _OnEnterStartScreen },
            { "EnterBrawlState", _OnEnterBrawl },
            { "EnterMapState", _OnEnterMap },
            { "ExitMapState", _OnExitMap },
            { "BrawlEnd", _OnVictoryOrDefeat },
            { "mute_audio", _OnMuteAudio },
            { "play_audio", _OnPlayAudio },
            { "on_ui_event", _OnUIEvent },
            { "BrawlCommitMenuOpen", _OnBrawlCommitMenuOpen },
            { "BrawlCommitMenuConfirm", _OnBrawlCommitMenuConfirm },
            { "BrawlCommitMenuCancel", _OnBrawlCommitMenuCancel },
            { "PoochTutorialStart", _OnPoochTutorialStart },
            { "PoochTutorialEnd", _OnPoochTutorialEnd },
            { "LevelUnlockStart", _OnLevelUnlockStart },
            { "LevelUnlockEnd", _OnLevelUnlockEnd },
            { "MenuSelect", _OnMenuSelect },
            { "MenuReject", _OnMenuReject },
            { "TutorialFlash", _OnTutorialFlash },
            { "CellDoorOpen", _OnCellDoorOpen },
            { "CellDoorClose", _OnCellDoorClose },
            { "JailbreakExplosion", _OnJailbreakExplosion },
            { "CollectCash", _OnCollectCash }
        };

        foreach (KeyValuePair<string, MessageHandler> kvp in AudioMessages)
        {
            Messaging.RegisterMessage(kvp.Key, kvp.Value);
        }

        // These three sit outside AudioMessages, so OnDestroy deregisters them by name.
        Messaging.RegisterMessage("ModalActiveUpdated", OnModalActiveUpdated);
        Messaging.RegisterMessage("GamePaused", OnGamePaused);
        Messaging.RegisterMessage("GameUnPaused", OnGameUnPaused);

        // Volume factors applied by PlayCharacterClip, keyed by the normalised cue name; a cue not
        // listed keeps the volume of 1 it is played at.
        m_character_mods_volume = new Dictionary<string, float>();
        m_character_mods_volume.Add("knuckles_walk", 0.75f);
        m_character_mods_volume.Add("bottles_walk", 0.75f);
        m_character_mods_volume.Add("blades_walk", 0.75f);
        m_character_mods_volume.Add("chains_walk", 0.65f);
        m_character_mods_volume.Add("hammer_walk", 0.95f);
        m_character_mods_volume.Add("bones_walk", 0.95f);
    }

    /// <summary>
    /// On open, saves the present cutoff and lowers it to m_musicLowPassInModal only if it is
    /// higher; on close, writes the saved value back. Mixer at 22000: saved, set to 3000, restored
    /// to 22000. Mixer at 2000: saved and left alone, restored to 2000.
    /// </summary>
    void OnModalActiveUpdated(Dictionary<string, MessageData> args)
    {
        if (ModalActive.State)
        {
            m_musicLowPassPreModal = GetMusicLowpassFilter();
            if (m_musicLowPassPreModal > m_musicLowPassInModal)
            {
                SetMusicLowpassFilter(m_musicLowPassInModal);
            }
        }
        else
        {
            SetMusicLowpassFilter(m_musicLowPassPreModal);
        }
    }

    /// <summary>
    /// Only walk loops are paused here; music loops and one-shots keep playing.
    /// </summary>
    void OnGamePaused(Dictionary<string, MessageData> args)
    {
        foreach (AudioClip clip in m_walkLoops.Values)
        {
            SoundPlayer.Pause(clip);
        }        
    }

    void OnGameUnPaused(Dictionary<string, MessageData> args)
    {
        foreach (AudioClip clip in m_walkLoops.Values)
        {
            SoundPlayer.UnPause(clip);
        }       
    }

    /// <summary>
    /// Stops and forgets every walk loop, where stopWalkLoop handles a single name.
    /// </summary>
    public void StopAllBrawlLoops()
    {
        foreach (AudioClip clip in m_walkLoops.Values)
        {
            SoundPlayer.Stop(clip);
        }        
        m_walkLoops.Clear();
    }

    /// <summary>
    /// Writes the same value to both exposed mixer parameters; GetMusicLowpassFilter reads back
    /// only MusicLowpass.
    /// </summary>
    public void SetMusicLowpassFilter(float lowpass)
    {
        m_acInstance.MainMixer.SetFloat("MusicLowpass", lowpass);
        m_acInstance.MainMixer.SetFloat("BackgroundLowpass", lowpass);
    }

    public float GetMusicLowpassFilter()
    {
        float lowpass = 0;
        m_acInstance.MainMixer.GetFloat("MusicLowpass", out lowpass);

        return lowpass;
    }

    /// <summary>
    /// Removes the handlers Awake registered and stops both loop sets; walk loops are not stopped
    /// here.
    /// </summary>
    void OnDestroy()
    {
        foreach (KeyValuePair<string, MessageHandler> kvp in AudioMessages)
        {
            Messaging.DeRegisterMessage(kvp.Key, kvp.Value);
        }

        Messaging.DeRegisterMessage("ModalActiveUpdated", OnModalActiveUpdated);
        Messaging.DeRegisterMessage("GamePaused", OnGamePaused);
        Messaging.DeRegisterMessage("GameUnPaused", OnGameUnPaused);

        StopAllLoops();

        if (m_acInstance == this)
            m_acInstance = null;
    }

    /// <summary>
    /// Sets every sound's volume back to 1, undoing the 0 set by _OnMuteAudio.
    /// </summary>
    private void _OnPlayAudio(Dictionary<string, MessageData> args)
    {
        SoundPlayer.AlterAllVolume(1f);
    }

    private void _OnMuteAudio(Dictionary<string, MessageData> args)
    {
        SoundPlayer.AlterAllVolume(0f);
    }

    private void _OnChainimation(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("chain_unlock", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnPowerbomb(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("lightning", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnMoneyCount(Dictionary<string, MessageData> args)
    {
    }

    private void _OnGuideToggle(Dictionary<string, MessageData> args)
    {
        // The message must carry an int 'visible'; 1 plays the enter cue, any other value the exit
        // cue.
        SoundPlayer.Play(args["visible"].Int == 1 ? "1percent_bar_enter_quick_guide" : "1percent_bar_exit_quick_guide", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnStartMove(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_bar_select_move", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnTileClicked(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_select_unoccupied_square", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnBrawlInteractionClick(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_gui_bar_general_touch", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnCommitTurn(Dictionary<string, MessageData> args)
    {
        // The message must carry an int 'player'; 1 plays the end-turn cue, any other value the
        // cancel cue.
        if (args["player"].Int == 1)
        {
            SoundPlayer.Play("1percent_bar_show_mess_end_turn", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        } 
        else
        {
            SoundPlayer.Play("1percent_bar_show_cancel_end_turn", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        }
    }

    private void _OnUnitClicked(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_bar_show_grid", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnStartDeploy(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_bar_select_character_touch_hold", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnDeploy(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_bar_select_character_drop", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnConfigScreenOpen(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_gui_map_icon_select_show_setup", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnConfigScreenClose(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_gui_map_discard_setup", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnBigBadaBoom(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_barrel_explode", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    /// <summary>
    /// Stops and removes the walk loop stored under the raw animation name; an unknown name does
    /// nothing.
    /// </summary>
    public void stopWalkLoop(string name)
    {
        if (m_walkLoops.ContainsKey(name))
        {
            SoundPlayer.Stop(m_walkLoops[name]);
            m_walkLoops.Remove(name);
        }
    }

    /// <summary>
    /// Strips 'jester_', maps 'boss_bones' to 'bones' and 'knuckles2' or 'bottles2' to their base
    /// names, then plays a dialogue cue (name plus '_dia', renamed for the 2-variants) and the
    /// animation cue, each only if it exists. Example: 'jester_knuckles2_walk' becomes
    /// 'knuckles_walk', tries 'suckles_walk_dia', then plays 'knuckles_walk' looped at 0.75 and
    /// stores it under 'jester_knuckles2_walk'.
    /// </summary>
    private void _OnCharacterAnimation(Dictionary<string, MessageData> args)
    {
        string animation = args["animation"].String;
        string original_animation = animation;

        bool knuckles2 = animation.Contains("knuckles2");
        bool bottles2 = animation.Contains("bottles2");

        animation = animation.Replace("jester_", string.Empty);
        animation = animation.Replace("boss_bones", "bones");
        animation = animation.Replace("knuckles2", "knuckles");
        animation = animation.Replace("bottles2", "bottles");

        //Does the animation contain walk?
        bool loop_animation = false;
        if (animation.Contains("walk"))
        {
            loop_animation = true;
        }

        bool animation_played = false;

        string dialog_name = animation + "_dia";
        if (knuckles2)
        {
            dialog_name = dialog_name.Replace("knuckles", "suckles");
        }
        if (bottles2)
        {
            dialog_name = dialog_name.Replace("bottles", "pottles");
        }

        if (SoundPlayer.ClipExists(dialog_name))
        {
            PlayCharacterClip(dialog_name);
            animation_played = true;
        }

        if (SoundPlayer.ClipExists(animation))
        {
            // Any earlier walk loop under the same raw name is stopped and removed first, so the
            // Add below never meets a duplicate key.
            if (loop_animation)
                stopWalkLoop(original_animation);
            AudioClip c = PlayCharacterClip(animation, loop_animation);
            if (loop_animation)
            {
                //we are walking
                m_walkLoops.Add(original_animation, c);
            }
        }
        else if (!animation_played) //no animation played and the cue does not exist
        {
            // Logged only when neither the dialogue cue nor the animation cue exists.
            Debug.Log("[ warning ]: sound : " + animation + " does not exist (and has no dialogue)");
        }
    }

    private Dictionary<string, float> m_character_mods_volume;
    /// <summary>
    /// Plays sound once or looped, applies its factor from m_character_mods_volume if one is
    /// listed, and returns the clip so walk loops can be stored.
    /// </summary>
    private AudioClip PlayCharacterClip(string sound, bool looping = false)
    {
        SoundLoopType loop = looping ? SoundLoopType.Looped : SoundLoopType.Once;
        AudioClip clip = SoundPlayer.Play(sound, loop, 1f, 0.0f, 1.0f, 0);

        if (m_character_mods_volume.ContainsKey(sound))
        {
            SoundPlayer.AlterVolume(clip, m_character_mods_volume[sound]);            
        }

        return clip;
    }

    private void _OnUIEvent(Dictionary<string, MessageData> args)
    {
        string audio = args["UIEvent"].String;

        // The message must carry a string 'UIEvent'. The prefix is added unless the name already
        // contains '1percent' anywhere, so 'click' becomes '1percent_click' and '1percent_click'
        // is left alone.
        if (!audio.Contains("1percent"))
            audio = "1percent_" + audio;

        if (SoundPlayer.ClipExists(audio))
        {
            SoundPlayer.Play(audio, SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        }
        else
        {
            Debug.Log("[ warning ]: sound : " + audio + " does not exist");
        }
    }

    private void _OnHideElement(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_gui_map_discard_setup", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnBrawlActivate(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_gui_map_setup_enter_brawl", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);        
    }

    private void _OnEnterBrawl(Dictionary<string, MessageData> args)
    {
        // Starts from the bar music and background; the checks below replace one or both.
        LoopData[] new_loops = new LoopData[2]{
         new LoopData("1percenters_bar_128", 0.75f), new LoopData("bar_background_128", 0.75f) };

        string scene_name = Player.CurrentLevel.Scene;
        // The tutorial level is tested first and swaps only the music, keeping the bar background.
        // 'boss' matches anywhere in the scene name and is tested before the prefix checks. A
        // scene matching none keeps the bar pair.
        if (Player.CurrentLevel.LevelNumber == -1)
        {
            new_loops[0] = new LoopData("tutorial_prison_music_loop_128", 0.75f);
        }
        else if (scene_name.Contains("boss"))
        {
            new_loops[0] = new LoopData("1percenters_boss_music_128_looped", 0.75f);
            new_loops[1] = new LoopData("warehouse_background_looped_128", 0.75f);
        }
        else if (scene_name.StartsWith("diner"))
        {
            new_loops[0] = new LoopData("1percenters_diner_2_128_looped", 0.75f);
            new_loops[1] = new LoopData("diner_background_128", 0.75f);
        }
        else if (scene_name.StartsWith("prison"))
        {
            new_loops[0] = new LoopData("1percenters_prisonbreak_2_128_looped", 0.75f);
            new_loops[1] = new LoopData("prison_background_128", 0.75f);
        }
        else if (scene_name.StartsWith("street") || scene_name.StartsWith("road"))
        {
            new_loops[0] = new LoopData("1percenters_streetlevel_128_looped", 0.75f);
            new_loops[1] = new LoopData("street_background_128", 0.75f);
        }
        else if (scene_name.StartsWith("warehouse"))
        {
            new_loops[0] = new LoopData("1percenters_warehouse_128_looped", 0.75f);
            new_loops[1] = new LoopData("warehouse_background_looped_128", 0.75f);
        }

        MixLoops(new_loops, 1f);
        // Restores a music level that a result jingle or tutorial may have lowered, and stops
        // ambient one-shots.
        SetMusicTargetVolume(1.0f);
        m_oneshot_sound_enabled = false;
    }

    private void _OnConfigSelection(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_gui_map_selections_in_setup", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnTurnChange(Dictionary<string, MessageData> args)
    {
        // The message must carry an int 'player'; 0 plays the players' turn cue, any other value
        // the opponents' cue.
        if (args["player"].Int == 0)
        {
            SoundPlayer.Play("1percent_bar_players_turn", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        }
        else
        {
            SoundPlayer.Play("1percent_bar_opponents_turn", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        }
    }

    private void _OnEnterStartScreen(Dictionary<string, MessageData> args)
    {
        LoopData[] new_loops = new LoopData[1]{
         new LoopData("start_screen_p2", 0.75f)};

        // Shorter 0.3 s crossfade, and the music target is left as it is.
        MixLoops(new_loops, 0.3f);

        m_oneshot_sound_enabled = false;
    }

    private void _OnEnterMap(Dictionary<string, MessageData> args)
    {
        LoopData[] new_loops = new LoopData[1]{
         new LoopData("1percenters_config_screen_128_looped", 0.75f) };

        // Same music as the config screen but without its background, crossfaded over 0.6 s.
        MixLoops(new_loops, 0.6f);
        SetMusicTargetVolume(1.0f);
        m_oneshot_sound_enabled = false;

        // Ends the alarm loop started by _OnJailbreakExplosion.
        SoundPlayer.StopAllByName("tutorial_alarm");
    }

    private void _OnExitMap(Dictionary<string, MessageData> args)
    {
        // Stops both loop sets at once, with no fade.
        StopAllLoops();
    }

    private void _OnActivateIntroNarrative(Dictionary<string, MessageData> args)
    {
        // A null set fades the current loops out over 0.5 s and leaves nothing playing afterwards.
        MixLoops(null, 0.5f);
    }

    private void _OnEnterConfig(Dictionary<string, MessageData> args)
    {
        LoopData[] new_loops = new LoopData[2]{
         new LoopData("1percenters_config_screen_128_looped", 0.75f), new LoopData("config_background_128", 0.75f)};

        MixLoops(new_loops, 1f);
        // The only handler that turns on the ambient one-shots Update schedules.
        m_oneshot_sound_enabled = true;
    }

    private void _OnVictoryOrDefeat(Dictionary<string, MessageData> args)
    {
        // Stops the alarm loop before the jingle. The message must carry a bool 'victory'.
        SoundPlayer.StopAllByName("tutorial_alarm");
        if (args["victory"].Bool)
        {
            SoundPlayer.Play("1percent_gui_bar_victory_musical_chains", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        }
        else
        {
            SoundPlayer.Play("1percent_gui_bar_defeat_musical_jester", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        }

        // Ducks the music under the result jingle. Entering the map or a brawl restores it.
        SetMusicTargetVolume(0.3f);
    }

    private void _OnUnlock(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percenters_unlock_jingle", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);

        SetMusicTargetVolume(0.3f);
    }


    // Brawl menu options
    private void _OnBrawlCommitMenuOpen(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_bar_show_mess_end_turn", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnBrawlCommitMenuConfirm(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_menu_confirm", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnBrawlCommitMenuCancel(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_menu_reject", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnGenericOpenWindow(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_map_menu_select", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnGenericCloseWindow(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_menu_reject", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnPoochTutorialStart(Dictionary<string, MessageData> args)
    {
        // Lowers music to 0.3 for the tutorial; its end message restores 1.0.
        SetMusicTargetVolume(0.3f);
    }

    private void _OnPoochTutorialEnd(Dictionary<string, MessageData> args)
    {
        SetMusicTargetVolume(1.0f);
    }

    private void _OnLevelUnlockStart(Dictionary<string, MessageData> args)
    {
        // Lowers music further, to 0.15, while the level unlock runs.
        SetMusicTargetVolume(0.15f);
    }

    private void _OnLevelUnlockEnd(Dictionary<string, MessageData> args)
    {
        SetMusicTargetVolume(1.0f);
    }

    private void _OnMenuSelect(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_menu_select", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnMenuReject(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_brawl_menu_reject", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnTutorialFlash(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("1percent_tutorial_flash", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnCellDoorOpen(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("celldoor_open_2sek", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnCellDoorClose(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("celldoor_close_1sek", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnJailbreakExplosion(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("tutorial_explosion", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
        // The alarm loops until EnterMapState or BrawlEnd stops it by name.
        SoundPlayer.Play("tutorial_alarm", SoundLoopType.Looped, 1f, 0.0f, 1.0f, 0);
    }

    private void _OnCollectCash(Dictionary<string, MessageData> args)
    {
        SoundPlayer.Play("collect_cash", SoundLoopType.Once, 1f, 0.0f, 1.0f, 0);
    }

    void SetMusicTargetVolume(float vol)
    {
        // Only sets the target; Update does the easing over the following frames.
        m_MusicVolumeTarget = vol;
    }

    void Update()
    {
        if (m_MusicVolumeTarget != m_MusicVolumeCurrent)
        {
            float fChangeSign = Mathf.Sign(m_MusicVolumeTarget - m_MusicVolumeCurrent);
            float fChange = Time.deltaTime * m_MusicVolumeFadeSpeed;
            if (fChangeSign > 0)
            {
                m_MusicVolumeCurrent = Mathf.Min(m_MusicVolumeCurrent + fChange, m_MusicVolumeTarget);
            }
            else
            {
                m_MusicVolumeCurrent = Mathf.Max(m_MusicVolumeCurrent - fChange, m_MusicVolumeTarget);
            }

            // Only the current set is rescaled here; while a crossfade runs, the block below
            // overwrites these volumes with its own factor.
            if (current_loops != null)
            {
                foreach (LoopData ld in current_loops)
                {
                    SoundPlayer.AlterVolume(ld.clip, m_MusicVolumeCurrent * ld.volume);
                }
            }
        }

        if (fade_timer > 0f)
        {
            // Factors are taken before the decrement, so the new set gets 0 on the first frame.
            // With a 1 s fade and 0.25 s gone, the old set plays at 0.75 and the new at 0.25, each
            // times ld.volume and the music level: 0.25 × 0.75 × 1 = 0.1875.
            float outVol = (fade_timer / fade_time_start);
            float inVol = 1f - (fade_timer / fade_time_start);
            fade_timer -= Time.deltaTime;

            if (fade_loops != null)
                foreach (LoopData ld in fade_loops)
                    SoundPlayer.AlterVolume(ld.clip, outVol * ld.volume * m_MusicVolumeCurrent);

            if (current_loops != null)
                foreach (LoopData ld in current_loops)
                    SoundPlayer.AlterVolume(ld.clip, inVol * ld.volume * m_MusicVolumeCurrent);
        }
        else if (fade_loops != null)
        {
            // A clip that the current set plays as well is its loop now, so it is left playing.
            foreach (LoopData ld in fade_loops)
                if (current_loops == null || System.Array.Find(current_loops, cur => cur.clip == ld.clip) == null)
                    SoundPlayer.Stop(ld.clip);
            fade_loops = null;
        }

        if (m_oneshot_sound_enabled)
        {
            // First enabled frame: waits 5 to 15 s before the first one-shot.
            if (m_oneshot_sound_timer == -1)
            {
                m_oneshot_sound_timer = Random.Range(5.0f, 15.0f);
            }
            else if (m_oneshot_sound_timer <= 0)
            {
                // Plays the ambient cue at 0.75, then waits 20 to 60 s for the next.
                m_oneshot_sound_clip = AudioController.PlaySound("map_oneshot");
                SoundPlayer.AlterVolume(m_oneshot_sound_clip, 0.75f);
                m_oneshot_sound_timer = Random.Range(20.0f, 60.0f);
            }
            else
            {
                // Clamped at 0, so counting down never reaches the -1 sentinel.
                m_oneshot_sound_timer = Mathf.Max(m_oneshot_sound_timer - Time.deltaTime, 0);
            }
        }
        else if (m_oneshot_sound_clip != null)
        {
            // Disabling resets the schedule, so the next enable waits 5 to 15 s again, and stops
            // the last one-shot.
            m_oneshot_sound_timer = -1;
            SoundPlayer.Stop(m_oneshot_sound_clip);
        }
    }
}
