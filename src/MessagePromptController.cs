using System;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;
using MessageHandler = Pelvivio.Messaging.MessageHandler;
using Pelvivio.JSON;
using Facebook;
using Pelvivio;

/// <summary>
/// Shows at most one tip prompt per brawl or map state change, and keeps per-prompt try counts and
/// opt-outs in a save file.
/// </summary>
public class MessagePromptController : MonoBehaviour {

	//
	// Public
	//
	public GameObject m_sharedAssets;
	public List<GameObject> m_messagePrompts;
	private bool m_encrypt = false;

	//
	// Private
	//
	private GameObject activePrompt;
	private bool inBrawl;
	private bool inMap;
	private int m_minimumTriesBetweenPrompts = 2;
	private string m_fileName = "MessagePromptController.dat";
	private string keyLastTries = "TriesLastPrompt";


	void Awake()
	{
		Pelvivio.Messaging.RegisterMessage("EnterBrawlState", OnEnterBrawlState);
		Pelvivio.Messaging.RegisterMessage("EnterMapState", OnEnterMapState);
	}

	void OnDestroy()
	{
		Pelvivio.Messaging.DeRegisterMessage("EnterBrawlState", OnEnterBrawlState);
		Pelvivio.Messaging.DeRegisterMessage("EnterMapState", OnEnterMapState);
	}

	void OnEnterBrawlState(Dictionary<string, Pelvivio.Messaging.MessageData> args)
	{
		inBrawl = true;
		inMap = false;

		EvaluatePrompts();
	}

	void OnEnterMapState(Dictionary<string, Pelvivio.Messaging.MessageData> args)
	{
		inBrawl = false;
		inMap = true;

		EvaluatePrompts();
	}

	void EvaluatePrompts()
	{
		// Reset states 
		activePrompt = null;
		// Clears every prompt before deciding which one to show, so a prompt from an earlier state
		// never lingers.
		m_sharedAssets.SetActive(false);

		// Loop through each prompt and see if any validate.
		bool hasTriggeredOnePrompt = false;
		
		// First load the dataFile
		Dictionary<string, object> messagePromptFile = new Dictionary<string, object>();
		if (PelvivioFileHelpers.IsExisting(m_fileName, false))
		{
			messagePromptFile = PelvivioFileHelpers.LoadDictionaryFromDisk(m_fileName, m_encrypt, false);
		}

		// Is the data file in need of updating?
		bool dataUpdated = false;

		// Make a check if we are allowed to trigger any prompt.
		// This counter makes sure that prompts are not triggered too often.
		bool allowedToTriggerNewPrompt = CheckTriesSinceLastPrompt(ref messagePromptFile, ref dataUpdated);		
		
		foreach (GameObject prompt in m_messagePrompts)
		{
			prompt.SetActive(false);

			// Because this prompt system uses Welmenia's saving and loading methods
			// we need unique keys.
			// Dictionaries are used instead of just values to make further additions.
			MessagePromptRules promptRules = prompt.GetComponent<MessagePromptRules>();
			Dictionary<string, object> dataFromFile = GetDataFromFile(ref messagePromptFile, promptRules, ref dataUpdated);		
			// Counts are stored as long because that is the form the save helpers round-trip.
			// Unboxing straight to int would throw.
			int tries = (int)(long)dataFromFile["tries"];
			bool optOut = (bool)dataFromFile["optOut"];

			// If all other conditions are valid and we have't already triggered a prompt this round
			// then we try out this one.
			if (allowedToTriggerNewPrompt && !hasTriggeredOnePrompt && !optOut && EvaluatePromptRules(promptRules, tries))
			{
				// Activate this prompt
				tries = 0;
				prompt.SetActive(true);
				m_sharedAssets.SetActive(true);
				activePrompt = prompt;

				// Make sure we don't activate any more prompts
				hasTriggeredOnePrompt = true;

				// We also want to update the number of sucessful attempts for last time and sort it
				dataUpdated = true;

				// Play sound
				AudioController.PlaySound("1percent_bar_enter_quick_guide", SoundLoopType.Once, 1f);

				// Debug logger
				Debug.Log("MessagePromptController, trigger prompt: " + promptRules.id);
			}
			else if (!optOut)
			{
				// This prompt failed for some reason
				tries++;
				// Opted-out prompts keep their stored count unchanged.
				dataUpdated = true;
			}
			
			// Lets return the information to our dictionary file
			messagePromptFile[promptRules.id] = CreateMessagePromptDictionary(tries, optOut);
		}

		// Save file if data has been updated.
		if (dataUpdated)
		{
			PelvivioFileHelpers.SaveDictionaryToDisk(m_fileName, messagePromptFile, m_encrypt, false);
		}
	}

	/// <summary>
	/// This method is for checking a prompts desired conditions versus the game current state.
	/// </summary>
	bool EvaluatePromptRules(MessagePromptRules promptRules, int tries)
	{
		bool used = false;

		// Does it fulfill at least the number of games played?
		if (tries >= promptRules.intervalToActivate)
		{
			used = true;

			// Now check extra optional parameters
			if (promptRules.onlyWhenAtLeastXCrewAreHurt > 0)
			{
				used = used && CheckCrewHealth(promptRules.onlyWhenAtLeastXCrewAreHurt);
			}

			if (promptRules.onlyIfCashCollectorAvailable)
			{
				used = used && CashCollectorAvailable();
			}

			if (promptRules.onlyInBrawl)
			{
				used = used && inBrawl;
			}

			if (promptRules.onlyInMap)
			{
				used = used && inMap;
			}
		}


		return used;
	}

	/// <summary>
	/// Let MessagePromptController handle number of tries before new messages triggers.
	/// </summary>
	bool CheckTriesSinceLastPrompt(ref Dictionary<string, object> messagePromptFile, ref bool dataUpdated)
	{
		bool newMessagesTriggerable = false;

		// Does the file contain number of tries since last prompt?
		if (!messagePromptFile.ContainsKey(keyLastTries))
		{
			// Seeding the counter at the minimum lets the very first evaluation show a prompt.
			messagePromptFile.Add(keyLastTries, (long)m_minimumTriesBetweenPrompts); 
		}

		int tries = (int)(long)messagePromptFile[keyLastTries];
		if (tries >= m_minimumTriesBetweenPrompts)
		{
			tries = 0;
			newMessagesTriggerable = true;
		}
		else
		{
			tries++;
		}

		// Assign new value
		messagePromptFile[keyLastTries] = tries;

		dataUpdated = true;

		return newMessagesTriggerable;
	}

	/// <summary>
	/// Grabs the data from the savefile, if there is no data insert new values.
	/// </summary>
	Dictionary<string, object> GetDataFromFile(ref Dictionary<string, object> messagePromptFile, MessagePromptRules promptRules, ref bool dataUpdated)
	{
		if (!messagePromptFile.ContainsKey(promptRules.id))
		{
			// New prompts start with tries equal to their interval, so their first check can pass
			// at once.
			messagePromptFile.Add(promptRules.id, CreateMessagePromptDictionary(promptRules.intervalToActivate, false));
			dataUpdated = true;
		}

		return (Dictionary<string, object>)messagePromptFile[promptRules.id];
	}

	/// <summary>
	/// Returns data in the form of a Dictionary acceptable by the PelvivioFileHelpers.
	/// </summary>
	Dictionary<string, object> CreateMessagePromptDictionary(int tries, bool optOut)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("tries", (long)tries);
		dict.Add("optOut", optOut);
		return dict;
	}

	/// <summary>
	/// When user hits the opt out prompt we need to make sure that the file is updated.
	/// </summary>
	void OptOutActivePrompt()
	{
		if (activePrompt != null)
		{
			// Load the conditionals
			Dictionary<string, object> messagePromptFile = new Dictionary<string, object>();
			// Writes only if the file already exists. EvaluatePrompts always saves, so it normally
			// does.
			if (PelvivioFileHelpers.IsExisting(m_fileName, false))
			{
				messagePromptFile = PelvivioFileHelpers.LoadDictionaryFromDisk(m_fileName, m_encrypt, false);

				// Insert new data
				messagePromptFile[activePrompt.GetComponent<MessagePromptRules>().id] = CreateMessagePromptDictionary(0, true);

				// Save to disk
				PelvivioFileHelpers.SaveDictionaryToDisk(m_fileName, messagePromptFile, m_encrypt, false);		
			}
		}
	}

	public void OnCloseButtonPressed()
	{
		if (activePrompt != null)
		{
			// Throws if the shared assets have no speech_bubble/tick_box Toggle.
			Toggle optOutTickBox = m_sharedAssets.transform.FindChild("speech_bubble/tick_box").GetComponent<Toggle>();
			if (optOutTickBox.isOn)
			{
				OptOutActivePrompt();
			}
			
			activePrompt.SetActive(false);
			activePrompt = null;
			m_sharedAssets.SetActive(false);

			// play sound			
			AudioController.PlaySound("1percent_brawl_menu_reject", SoundLoopType.Once, 1f);
		}
	}

	public bool CashCollectorAvailable()
	{
		foreach (var pair in Configure.CurrencyGeneratorTemplates)
		{
			CurrencyGeneratorTemplate generator = pair.Value;

			int currentGrind = UserModelActions.CollectGrind.CalculateGrindAvailable(PelvivioMetrics.GetUtcTimeTruncated(), generator.LevelNumber);

			// True when any currency generator is completely full.
			if (currentGrind == generator.MaximumGrind)
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckCrewHealth(int minHurt)
	{
		int numCrewHurt = 0;

		foreach (var member in Player.CrewRoster)
		{
			var c = Player.GetCrewMember(member);

			// A member counts as hurt below 90% health.
			if (c != null && c.Health.HealthRatio < 0.9f)
			{
				numCrewHurt ++;
			}
		}

        Debug.Log("CheckCrewHealth, hurt: " + numCrewHurt + " minHurt: " + minHurt);
		return (numCrewHurt >= minHurt);
	}

	public bool HasActivePrompt()
	{
		return (activePrompt != null);
	}
}
