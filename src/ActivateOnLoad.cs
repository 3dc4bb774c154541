/*
 * Decides whether to switch a target object on or off, either at start or, when
 * m_evaluate_after_brawl_preview is set, on the "OnBrawlPreviewExit" message, which OnDestroy
 * unregisters under the same flag. Evaluate starts from activation and each check can only turn it
 * off: avoided levels, a comparison with the current level, the highest level reached and a
 * once-only key.
 */
using System;
using UnityEngine;
using Pelvivio;

public class ActivateOnLoad : MonoBehaviour
{
	public enum compare_operators : int {
		equals,
		less_than,
		greater_than,
	}
	
	public GameObject m_object_to_activate;
	public GameObject m_optional_object_to_deactivate;
	public int m_check_level_number = -1;
	public bool m_only_when_check_level_is_max_level = false;
	public string m_avoid_levels = string.Empty;
	public compare_operators m_level_number_compare_to_current = compare_operators.equals;
	public bool m_evaluate_after_brawl_preview = false;
	public string m_trigger_once_key = string.Empty;
	
	void Start()
	{
		if (m_evaluate_after_brawl_preview)
			Messaging.RegisterMessage("OnBrawlPreviewExit", OnBrawlPreviewExit);
		else
			Evaluate();
	}
	
	public void OnBrawlPreviewExit(System.Collections.Generic.Dictionary<string, Messaging.MessageData> args)
	{
		Evaluate();
	}
	
	void OnDestroy()
	{
		if (m_evaluate_after_brawl_preview)
			Messaging.DeRegisterMessage("OnBrawlPreviewExit", OnBrawlPreviewExit);
	}
	
	void Evaluate()
	{
		bool activate = true;
		// An empty m_avoid_levels splits into one empty token, which never matches a level number.
		string[] avoid_levels = m_avoid_levels.Split(' ');
		
		if (activate && m_check_level_number >= 0 && Player.CurrentLevel != null)
		{
			int current_level_number = Player.CurrentLevel.LevelNumber;
			
			foreach(string avoid in avoid_levels)
				if (avoid.Equals(current_level_number.ToString()))
				{
					activate = false;
					break;
				}
			
			if (activate && !m_only_when_check_level_is_max_level)
			{
				switch (m_level_number_compare_to_current)
				{
				case compare_operators.equals:
					activate = m_check_level_number == Player.CurrentLevel.LevelNumber;
					break;
				case compare_operators.less_than:
					// The current level is the left operand: a check level of 3 with less_than
					// activates only on levels below 3.
					activate = Player.CurrentLevel.LevelNumber < m_check_level_number;
					break;
				case compare_operators.greater_than:
					activate = Player.CurrentLevel.LevelNumber > m_check_level_number;
					break;
				}
			}
		}
		
		// This check runs even when m_check_level_number is negative.
		if (activate && m_only_when_check_level_is_max_level)
			if (m_check_level_number != Player.MaxLevelReached.LevelNumber)
			{
				activate = false;
			}
		
		// It comes last, so Player.CheckSetTriggerOnce is called only after every other check has
		// passed.
		if (activate && m_trigger_once_key != string.Empty && !Player.CheckSetTriggerOnce(m_trigger_once_key))
			activate = false;
			
		if (activate)
		{
			m_object_to_activate.SetActive(true);
			
			// The optional object is turned off only on activation.
			if (m_optional_object_to_deactivate != null)
				m_optional_object_to_deactivate.SetActive(false);
		}
		else
			m_object_to_activate.SetActive(false);
	}
}
