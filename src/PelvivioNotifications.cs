/*
 * Schedules local reminders when the app is paused or quits, and cancels all notifications on wake
 * and on resume. It queues fixed one-day and one-week reminders, plus one for full crew health and
 * one for full cash generators. Each of the last two uses the longest wait across all entries in
 * Player.UserData and the config. Ids are string hash codes, so the same name gives the same id
 * within a run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PelvivioNotifications : MonoBehaviour
{
	void Awake()
	{
		DescheduleGameNotifications ();
	}

	static void DescheduleGameNotifications()
	{
		ELANManager.CancelAllNotifications();
	}

	/// <summary>
	/// Finds the longest time until any generator is full, computed as (MaximumGrind - available) /
	/// (GrindPerHour / 3600). For example, a maximum of 100 with 40 available at 120 per hour gives
	/// 60 / 0.0333 = 1800 seconds. Generators without a template are ignored, and the result is 0
	/// when there are no timers.
	/// </summary>
	static int GetSecondsUntilCashBankFull()
	{
		int max_delta_t = 0;
		if( Player.UserData != null )
		{
			object timer;
			if (Player.UserData.TryGetValue ("timer", out timer)) 
			{
				Dictionary<string, object> timers = (Dictionary<string, object>)Player.UserData ["timer"];
				foreach(KeyValuePair<string, object> kv in timers)
				{
					string genid = kv.Key;
					
					int generatorId = Int32.Parse(genid);
					DateTime timeNow = PelvivioMetrics.GetUtcTimeTruncated ();
					int grindAvailable = UserModelActions.CollectGrind.CalculateGrindAvailable (timeNow, generatorId);
					
					CurrencyGeneratorTemplate template;
					if( Configure.CurrencyGeneratorTemplates.TryGetValue(generatorId, out template) )
					{
						int remaining_space = (template.MaximumGrind - grindAvailable);
						float grind_per_second = (float)template.GrindPerHour / (3600.0f);
						int delta_t = (int)(remaining_space / grind_per_second);
						if( delta_t > max_delta_t )
							max_delta_t = delta_t;
					}
				}
			}
		}
		return max_delta_t;
	}

	/// <summary>
	/// Finds the longest regeneration time across the crew, computed as missing HP times
	/// HealthRegenTime divided by HealthRegenAmount. For example, 30 missing HP at 60 per 10 HP
	/// gives 180. The result is 0 when there is no crew.
	/// </summary>
	static int GetSecondsUntilTeamFullHealth()
	{
		int max_delta_t = 0;
		if (Player.UserData != null)
		{
			object crew;
			if (Player.UserData.TryGetValue ("crew", out crew)) 
			{
				Dictionary<string, object> crewMembers = (Dictionary<string, object>)Player.UserData ["crew"];
				foreach(var kv in crewMembers)
				{
					string id = kv.Key;
					Dictionary<string, object> crewData = (Dictionary<string, object>)kv.Value;
					long currenthealth = (long)crewData ["health"];
					long maxhealth = Configure.CrewTemplates [id].Health;
					long hp_to_regen = (maxhealth - currenthealth);
					int delta_t = (int)(hp_to_regen * Configure.ConfigValues.HealthRegenTime / (Configure.ConfigValues.HealthRegenAmount));
					if( delta_t > max_delta_t )
						max_delta_t = delta_t;
				}
			}
		}
		return max_delta_t;
	}
	
	static void ScheduleGameNotifications()
	{
		string away_a_day_msg = PelvivioGUIText.GetLocalisedText( "away_for_day_msg" );
		string away_a_week_msg = PelvivioGUIText.GetLocalisedText( "away_for_week_msg" );

		string team_healed_msg = PelvivioGUIText.GetLocalisedText( "team_healed_msg" );
		string cash_generated_msg = PelvivioGUIText.GetLocalisedText( "cash_generated_msg" );

		float one_day = 60.0f * 60.0f * 24; // 1 day

		if( away_a_day_msg != null )
			ScheduleNotification("OnAwayForaDay", away_a_day_msg, one_day);

		if( away_a_week_msg != null )
			ScheduleNotification("OnAwayForAWeek", away_a_week_msg, 7 * one_day);

		// Waits of 5 seconds or less get no notification.
		int min_delta_t = 5;
		int delta_t = GetSecondsUntilTeamFullHealth ();
		if (delta_t > min_delta_t)
			ScheduleNotification ("OnTeamHealed", team_healed_msg, delta_t);

		delta_t = GetSecondsUntilCashBankFull ();
		if (delta_t > min_delta_t)
			ScheduleNotification ("OnCashGenerated", cash_generated_msg, delta_t);
	}
	
	static void CancelNotification(string id)
	{
		ELANManager.CancelLocalNotification (id.GetHashCode ());
	}
	
	/// <summary>
	/// time is in seconds from now; when it is 0 or less, no fire date is set.
	/// </summary>
	static void ScheduleNotification(string id, string message, float time = 0)
	{
		DateTime fireDate = DateTime.Now.AddSeconds(time);		
		ELANNotification notification = new ELANNotification();
		notification.ID = id.GetHashCode ();
		notification.message = message;
		notification.title = "Rumble City";
		notification.useVibration = true;
		if( time > 0 )
			notification.setFireDate(fireDate);

		ELANManager.sendParametrizedNotification(notification);
	}

	void OnApplicationQuit()
	{
		ScheduleGameNotifications ();
	}
	
	/// <summary>
	/// Pausing schedules the reminders and resuming cancels them all, so reminders fire only while
	/// the app is away.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause) 
		{
			ScheduleGameNotifications();
		}
		else
		{
			DescheduleGameNotifications();
		}
	}
}
