/// <summary>
/// Keeps the player's data as static, process-wide state. ms_UserData is the parsed user dictionary
/// that the getters read, and the GUI values and crew instances mirror it after each refresh.
/// Changes go through ApplyUserUpdateAction, which applies an action to the dictionary, refreshes
/// the mirrors and appends the action to two files: actions.dat for replay and send.dat for upload.
/// initUserNoConnection loads user.dat and replays actions.dat. ReceiveUserDataFromServer only
/// parks a server copy, which SynchroniseWithServer installs before posting send.dat. Most getters
/// cast entries directly, so ms_UserData must be loaded and hold the expected keys.
/// </summary>
public class Player
{
	// =============
	// PRIVATE
	// =============
	// Constants:
	private const string ActionsFileName = "actions.dat";
	/// <summary>
	/// This queue is separate from actions.dat. It is trimmed once the server accepts an upload,
	/// while actions.dat is cut down to actions newer than the server's last action time.
	/// </summary>
	private const string ActionsToSendFileName = "send.dat";
	
	// Properties:
	private static System.Collections.Generic.Dictionary<string, object>		ms_UserData = null;
	/// <summary>
	/// Server copy waiting to be installed. ReceiveUserDataFromServer sets it, and
	/// SynchroniseWithServer clears it after it has replaced ms_UserData.
	/// </summary>
	private static System.Collections.Generic.Dictionary<string, object>		ms_ServerUserData = null;
	
	// GUI Properties:
	private static ObservedValue<int>				m_GUILevelGrindAward = new ObservedValue<int>(0);
	private static ObservedValue<int>				m_GUILevelStarsAward = new ObservedValue<int>(0);
	private static ObservedValue<string>			m_GUIPlayerName = new ObservedValue<string>(string.Empty);
	private static ObservedValue<string>			m_GUILevelName = new ObservedValue<string>(string.Empty);
	private static ObservedValue<int>				m_GUITotalStarCount = new ObservedValue<int>(0);
	/// <summary>
	/// Both currency values are rewritten from ms_UserData on every refresh, and both notify the
	/// callbacks added by AddCurrencyModifiedObserver.
	/// </summary>
	private static CurrencyValue					m_GUICurrencyGrind = new CurrencyValue(0);
	private static CurrencyValue					m_GUICurrencyPremium = new CurrencyValue(0);
	
	
	// Crew:
	private static System.Collections.Generic.Dictionary<string, CrewMemberInstance>	m_Crew = new System.Collections.Generic.Dictionary<string, CrewMemberInstance>();
	

	// =============
	// PUBLIC
	// =============
	// Properties:
	public static System.Collections.Generic.Dictionary<string, object> UserData { get { return ms_UserData; } }

	public static int		CrewCount { get { return m_Crew.Count; } }
	public static bool		IsCrewMember(string id) { return m_Crew.ContainsKey(id); }
	/// <summary>
	/// Returns a new array holding the crew ids in the dictionary's enumeration order, so changing
	/// the array does not touch m_Crew.
	/// </summary>
	public static string[]	CrewRoster 
	{ 
		get 
		{ 
			string[] crew = new string[m_Crew.Keys.Count];
			m_Crew.Keys.CopyTo(crew, 0);
			return crew;
		}
	}

	/// <summary>
	/// Reads gates[gate number as text] as a list of key strings, e.g. gate 3 reads gates["3"]. A
	/// missing gates section or gate entry gives an empty list.
	/// </summary>
	public static System.Collections.Generic.List<string> GetKeysForGate(GateInfo gate_info)
	{
		System.Collections.Generic.List<string>	keys = new System.Collections.Generic.List<string>();

		string			keys_key = gate_info.GateNumber.ToString();
		if( ms_UserData.ContainsKey("gates") )
		{	
			System.Collections.Generic.Dictionary<string, object>	gates_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["gates"];
			object								output = null;
			if(gates_data.TryGetValue(keys_key, out output))
			{
				foreach(string key in (System.Collections.Generic.List<object>)output)
				{
					keys.Add(key);
				}
			}
		}

		return keys;
	}

	/// <summary>
	/// Sums the per-level star counts stored under score. Each value must be a boxed long, and an
	/// empty score gives 0.
	/// </summary>
	public static int		StarCount	
	{ 
		get 
		{
			System.Collections.Generic.Dictionary<string, object>	score_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["score"];
			int			total_stars	= 0;
			foreach(System.Collections.Generic.KeyValuePair<string, object> i in score_data) total_stars += (int)(long)i.Value; 
			return total_stars;
		} 
	}

	/// <summary>
	/// Score keys are level numbers as text, so level -1 reads key "-1". A level with no entry
	/// gives 0.
	/// </summary>
	public static int GetStarsAwardedForLevel(int level_number)
	{
		string		id = level_number.ToString();
		System.Collections.Generic.Dictionary<string, object>	score_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["score"];
		object								output = null;

		if(score_data.TryGetValue(id, out output)) return (int)(long)output;

		return 0;
	}

	/// <summary>
	/// Builds one inbox message per entry under social_messages, using the entry key as the message
	/// id. Null entries are skipped, and a missing section gives an empty list. Each message must
	/// hold sender and actions strings.
	/// </summary>
	public static System.Collections.Generic.List<Inbox.Message> PelvivioMessages
	{
		get
		{
			System.Collections.Generic.List<Inbox.Message> 	messages = new System.Collections.Generic.List<Inbox.Message>();
		
			if(ms_UserData.ContainsKey("social_messages"))
			{
				System.Collections.Generic.Dictionary<string, object>	social_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["social_messages"];
				
				foreach(System.Collections.Generic.KeyValuePair<string, object> pair in social_data)
				{
					string 		id = pair.Key;
					if(pair.Value != null) 
					{
						System.Collections.Generic.Dictionary<string, object>	message = (System.Collections.Generic.Dictionary<string, object>)pair.Value;
					
						string 			sender = (string)message["sender"];
						string 			actions = (string)message["actions"];
					
						messages.Add(new Inbox.Message(sender, actions, id, Inbox.Message.Source.Welmenia_Message));
					}
				}
			}
		
			return messages;
		}
	}

	public static Level MaxLevelReached
	{
		get
		{
			System.Collections.Generic.Dictionary<string, object>	score_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["score"];
			// Starting below every level makes an empty score resolve to max_level_reached + 1 =
			// -1, the first level.
			int			max_level_reached	= -2;
			foreach(System.Collections.Generic.KeyValuePair<string, object> pair in score_data) 
			{
				// Score keys must parse as integers; Int32.Parse throws FormatException on any
				// other text.
				int		level_number		= System.Int32.Parse(pair.Key);
				if(level_number > max_level_reached)
				{
					max_level_reached = level_number; 
				}
			}
			// The next level after the highest scored one, capped at the last level. Levels are
			// numbered from -1 (the tutorial), so the last is Count-2: with levels -1..9, highest
			// key 4 gives min(5, 9) = 5; highest key 9 gives 9.
			return Configure.Levels[(int)UnityEngine.Mathf.Min((float)(max_level_reached+1),(float)(Configure.Levels.Count-2))];
		}
	}

	/// <summary>
	/// Returns the stored count for the item, or 0 when the item id has no entry.
	/// </summary>
	public static int InventoryAvailableItemCount(string item_id)
	{
		System.Collections.Generic.Dictionary<string, object>	items_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["items"];
		object								output = null;
		if(items_data.TryGetValue(item_id, out output)) return (int)(long)output;
		
		return 0;
	}

	/// <summary>
	/// Counts the distinct item ids stored, not the total quantity held.
	/// </summary>
	public static int InventorySize { 
		get
		{
			System.Collections.Generic.Dictionary<string, object>	items_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["items"];
			return items_data.Count;
		}
	}

	/// <summary>
	/// Checks only that every item id in the product already has an entry in items. Quantities and
	/// price are ignored, and a product with no items returns true.
	/// </summary>
	public static bool IsProductAvailable(ProductSpecification product)
	{
		System.Collections.Generic.Dictionary<string, object>	items_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["items"];
		
		foreach(System.Collections.Generic.KeyValuePair<string, int> pair in product.Items) 
		{
			if(items_data.ContainsKey(pair.Key) == false) return false;
		}

		return true;
	}

	public static Level CurrentLevel
	{
		get { return m_CurrentLevel; }
		// Also updates the GUI level name, falling back to the raw level id when no localised text
		// exists. The value must not be null, since its Id is read here.
		set 
		{
			m_CurrentLevel = value;
			string requested_text = PelvivioGUIText.GetLocalisedText(m_CurrentLevel.Id);
			m_GUILevelName.Value = (requested_text == null) ? m_CurrentLevel.Id : requested_text;
		}
	}
	private static Level m_CurrentLevel;

	/// <summary>
	/// Returns a new array of the item ids held, with no counts.
	/// </summary>
	public static string[] UnlockedItems 
	{ 
		get 
		{
			System.Collections.Generic.Dictionary<string, object>	items_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["items"];
			string[] items = new string[items_data.Keys.Count];
			items_data.Keys.CopyTo(items, 0);
			return items;
		}
	}

	/// <summary>
	/// Returns null for an id that is not in the crew.
	/// </summary>
	public static CrewMemberInstance GetCrewMember(string crew_member_id)
	{
		CrewMemberInstance output = null;
		m_Crew.TryGetValue(crew_member_id, out output);
		return output;
	}

	/// <summary>
	/// Usage is tracked before the crew check. An id outside the crew still applies one unit of the
	/// item, with a null crew member.
	/// </summary>
	public static void UseItem(string item_id, string crew_member_id)
	{
		PelvivioMetrics.TrackItemUsed( item_id );
		if(m_Crew.ContainsKey(crew_member_id) == true)
		{
			ApplyUserUpdateAction(new UserModelActions.UseItem(item_id, 1, crew_member_id));
		}
		else
		{
			ApplyUserUpdateAction(new UserModelActions.UseItem(item_id, 1, null));
		}
	}

	/// <summary>
	/// The same callback is attached to both currencies, so a change to either one calls it.
	/// </summary>
	public static void AddCurrencyModifiedObserver(OnValueChangedGeneric callback)
	{
		m_GUICurrencyGrind.AddObserver(callback);
		m_GUICurrencyPremium.AddObserver(callback);
	}

	public static void RemoveCurrencyModifiedObserver(OnValueChangedGeneric callback)
	{
		m_GUICurrencyGrind.RemoveObserver(callback);
		m_GUICurrencyPremium.RemoveObserver(callback);
	}

	/// <summary>
	/// Balances may be boxed as long or as double, so both are read. A double is truncated toward
	/// zero, e.g. 12.9 counts as 12.
	/// </summary>
	public static bool CanAfford(ProductSpecification product)
	{
		int	current_premium_balance	= (ms_UserData["premium"] is long) ? (int)(long)ms_UserData["premium"] : (int)(double)ms_UserData["premium"];
		int	current_grind_balance	= (ms_UserData["grind"] is long) ? (int)(long)ms_UserData["grind"] : (int)(double)ms_UserData["grind"];

		return (product.Currency == Configure.CurrencyType.GRIND) 
					? (current_grind_balance >= product.Price)
					: (current_premium_balance >= product.Price);
	}

	/// <summary>
	/// Returns without any effect when the product is unaffordable. Tracking happens only when the
	/// purchase goes ahead.
	/// </summary>
	public static void BuyProduct(ProductSpecification product)
	{
		if(CanAfford(product))
		{
			PelvivioMetrics.TrackProductPurchase(product);
			ApplyUserUpdateAction(new UserModelActions.BuyProduct(product.Id));
		}
	}

	public static void UpdateHealth()
	{
		// Update all of the player crew members with the most they can heal given the modified time:
		System.DateTime current_time = PelvivioMetrics.GetUtcTimeTruncated();
		ApplyUserUpdateAction(new UserModelActions.UpdateHealth(current_time));
	}

	// =============
	// PRIVATE
	// =============
	private static void RefreshCachedUserDataValues()
	{
		// Copies the balances and total stars into the observed GUI values, then syncs the crew
		// instances. Crew entries are only ever added here, so an id that leaves the crew data
		// keeps its instance.
		m_GUICurrencyPremium.Value = (ms_UserData["premium"] is long) ? (int)(long)ms_UserData["premium"] : (int)(double)ms_UserData["premium"];
		m_GUICurrencyGrind.Value = (ms_UserData["grind"] is long) ? (int)(long)ms_UserData["grind"] : (int)(double)ms_UserData["grind"];
		m_GUITotalStarCount.Value = Player.StarCount;

		// Bring the cached crew members in line with the stored health and update times:
		System.Collections.Generic.Dictionary<string, object>	crew_data = (System.Collections.Generic.Dictionary<string, object>)ms_UserData["crew"];
		foreach(System.Collections.Generic.KeyValuePair<string, object> pair in crew_data)
		{
			string id = pair.Key;
			System.Collections.Generic.Dictionary<string, object>	crew_member = (System.Collections.Generic.Dictionary<string, object>)pair.Value;
			
			int health = (int)(long)crew_member["health"];
			// last_update goes through DateTime.Parse, so the stored text must be in a format that
			// Parse accepts.
			System.DateTime 	time_of_last_update = System.DateTime.Parse((string)crew_member["last_update"]);

			CrewMemberInstance	crew_member_instance;
			
			if(m_Crew.TryGetValue(id, out crew_member_instance) == false)
			{
				// A new instance needs a template under the same id in Configure.CrewTemplates.
				crew_member_instance = new CrewMemberInstance(Configure.CrewTemplates[ id ], time_of_last_update);
				m_Crew.Add(id, crew_member_instance);
			}

			// Existing instances take the stored time and health, overwriting any health they
			// reached locally.
			crew_member_instance.LastUpdateTime = time_of_last_update;
			crew_member_instance.Health.CurrentHealth.Value = health;
		}
	}

	// Delegate functions:
	/**
	 * This occurs when we get an update back from the server after saying we will be offline.
	 */
	public static void initUserNoConnection( PelvivioBackend.Response response )
	{
		// Ignores the response and loads the saved user.dat.
		ms_UserData = PelvivioFileHelpers.LoadDictionaryFromDisk("user.dat", true, false);
		
		// Apply any actions done while offline:
		if(PelvivioFileHelpers.IsExisting(ActionsFileName, false) == true)
		{
			System.Collections.Generic.List<object>			 actions_as_dictionary	= PelvivioFileHelpers.LoadListFromDisk(ActionsFileName, true, false);
			System.Collections.Generic.List<UserModelAction>	 actions				= UserModelAction.ConstructActionList(actions_as_dictionary);
			// Replaying actions.dat in file order on top of user.dat restores the changes made
			// since user.dat was last written.
			foreach(UserModelAction action in actions) action.Apply(ms_UserData);
		}
		
		RefreshCachedUserDataValues();
	}

	private static void OnUpdateUserSuccess(PelvivioBackend.Response response, int sent_count)
	{
		// Clear out the local waiting (now sent) actions; those added while the call was under way stay to be sent:
		System.Collections.Generic.List<object> actions = PelvivioFileHelpers.IsExisting(ActionsToSendFileName, false) ? PelvivioFileHelpers.LoadListFromDisk(ActionsToSendFileName, true, false) : new System.Collections.Generic.List<object>();
		// Example: 3 actions sent and 5 now on disk leaves the last 2. If the file shrank
		// meanwhile, Min keeps RemoveRange within bounds.
		actions.RemoveRange(0, System.Math.Min(sent_count, actions.Count));
		// Deleting an empty queue makes SynchroniseWithServer's existence check skip the upload.
		if (actions.Count == 0)
			PelvivioFileHelpers.Kill(ActionsToSendFileName, false);
		else
			PelvivioFileHelpers.SaveListToDisk(ActionsToSendFileName, actions, true);
	}

	/// <summary>
	/// Order matters: server data replaces the local copy first, then pending actions are posted.
	/// The sent actions leave send.dat only in the success callback, so after a failed call they are
	/// sent again next time.
	/// </summary>
	public static void SynchroniseWithServer()
	{
		// Replace the local data with the server version if we have one for some reason
		if( ms_ServerUserData != null )
		{
			// Installing the server copy first lets actions.dat replay onto the fresh data before
			// anything is posted.
			RefreshUserFromServer( ms_ServerUserData );
			ms_ServerUserData = null;
		}
		
		// Send any actions to the server that took place while offline:
		if(PelvivioFileHelpers.IsExisting(ActionsToSendFileName, false) == true)
		{
			System.Collections.Generic.List<object>	actions		= PelvivioFileHelpers.LoadListFromDisk(ActionsToSendFileName, true, false);
			string										actions_as_string	= Pelvivio.JSON.Json.Serialize(actions);
		
			// The count is captured here so that the success callback removes only these actions,
			// even if more are appended before it runs.
			int											sent_count			= actions.Count;
			// All pending actions travel as one JSON string under the actions key.
			PelvivioBackend.Call("updateUser", new System.Collections.Generic.Dictionary<string, object>{{"actions", actions_as_string}}, 	delegate(PelvivioBackend.Response response) { OnUpdateUserSuccess(response, sent_count); }, null);
		}
	}
	
	private static void RefreshUserFromServer( System.Collections.Generic.Dictionary<string, object> server_user_data )
	{
		// Save the Server Version of the user file:
		ms_UserData = server_user_data;
		// user.dat is saved as the plain server state, before the local actions are replayed onto
		// the in-memory copy.
		PelvivioFileHelpers.SaveDictionaryToDisk("user.dat", ms_UserData, true, false);
		
		// Get the last action time of the returned data to work out if we have any new changes to destroy:
		System.DateTime		last_action_time	= new System.DateTime(1969, 7, 21, 2, 56, 00);
		object				temp = null;
		if(ms_UserData.TryGetValue("last_action_time",out temp))
		{
			last_action_time = System.DateTime.Parse((string)temp);
		}

		// Remove any data that has happened before the last update time from the server - effectively what it returned was older than our actions so we cache them up to be reapplied on 'restore':
		if(PelvivioFileHelpers.IsExisting(ActionsFileName, false) == true)
		{
			System.Collections.Generic.List<object>				 actions_as_dictionary	= PelvivioFileHelpers.LoadListFromDisk(ActionsFileName, true, false);
			System.Collections.Generic.List<UserModelAction>	 actions				= UserModelAction.ConstructActionList(actions_as_dictionary);
			System.Collections.Generic.List<object>				 newer_actions_data		= new System.Collections.Generic.List<object>();
			foreach(UserModelAction action in actions)
			{
				// Only actions newer than the server's last action are reapplied and kept. Older
				// ones are taken as already present in the server data and dropped from
				// actions.dat.
				if( action.IsYoungerThan( last_action_time ) )
				{
					action.Apply(ms_UserData);
					newer_actions_data.Add(action.Serialise());
				}
			}

			PelvivioFileHelpers.SaveListToDisk(ActionsFileName, newer_actions_data, true);
		}
		
		RefreshCachedUserDataValues();	
	}

	public static void ReceiveUserDataFromServer(PelvivioBackend.Response response)
	{
		// Only stores the data; nothing changes until SynchroniseWithServer runs. A response that
		// is not a dictionary stores null, which SynchroniseWithServer skips.
		ms_ServerUserData = (response.Data() as System.Collections.Generic.Dictionary<string, object>);
	}

	public static void SetGUIBindings()
	{
		// Binds the GUI text keys to the observed values, so later assignments to those values
		// reach the bound text.
		PelvivioGUIText.AddKeyToValueDataBinding("player_grind_currency", m_GUICurrencyGrind);
		PelvivioGUIText.AddKeyToValueDataBinding("player_premium_currency", m_GUICurrencyPremium);
		PelvivioGUIText.AddKeyToValueDataBinding("player_name", m_GUIPlayerName);
		PelvivioGUIText.AddKeyToValueDataBinding("level_stars_award", m_GUILevelStarsAward);
		PelvivioGUIText.AddKeyToValueDataBinding("level_grind_award", m_GUILevelGrindAward);
		PelvivioGUIText.AddKeyToValueDataBinding("level_name", m_GUILevelName);
		PelvivioGUIText.AddKeyToValueDataBinding("player_star_count", m_GUITotalStarCount);
	}

	/**
	 *	Facebook Messages
	 */
	public static void SetFacebookUserData(PelvivioFacebook.FBUserData user_data)
	{
			m_GUIPlayerName.Value = user_data.Name;
	}

	/*
	*	User Actions 
	*/
	public static void ApplyUserUpdateAction(UserModelAction action)
	{
			// Apply the Action to the Model and Serialise it:
			action.Apply(ms_UserData);
			// Refreshing straight after Apply keeps the GUI values and crew instances in step with
			// the changed dictionary.
			RefreshCachedUserDataValues();
			System.Collections.Generic.Dictionary<string, object>	serialised_action = action.Serialise();

			// Store the Serialised Action Locally to prevent artifacting:
			PelvivioFileHelpers.AppendDictionaryToDisk(ActionsFileName, serialised_action, true);
			PelvivioFileHelpers.AppendDictionaryToDisk(ActionsToSendFileName, serialised_action, true);
	}

	/* 
	*	Gaming Actions
	*/
	public static void SetScore(int level_number, int star_count )
	{
		// Level -1 is treated as a challenge level. It never posts to the wall and always shows 3
		// stars.
		bool	is_challenge_level = (level_number == -1);
		// This is read before the action is applied, so the comparison below sees the previous
		// best.
		int		existing_star_count = GetStarsAwardedForLevel(level_number);

		System.DateTime 	utcTimeTruncated = PelvivioMetrics.GetUtcTimeTruncated();
		ApplyUserUpdateAction(new UserModelActions.SetScore(level_number, star_count, utcTimeTruncated)); 

		// A wall post needs a better score than before, e.g. 2 stars over an old 1, and Facebook
		// attached.
		if( existing_star_count < star_count && !is_challenge_level && PelvivioFacebook.FacebookAttached == true) 
		{
			PelvivioFacebook.PostToWall("finish", "brawl", null);
		}

		m_GUILevelStarsAward.Value = (is_challenge_level) ? 3 : star_count;
		int grind_award_for_level = Configure.Levels[level_number].GrindReward;
		// The grind shown is the level's configured reward, whatever the star count.
		m_GUILevelGrindAward.Value = grind_award_for_level;
	}

	/// <summary>
	/// With no triggeronce.dat yet no flag has fired, so this returns true; only CheckSetTriggerOnce
	/// creates the file.
	/// </summary>
	public static bool CanTriggerOnce(string flag)
	{
		string trigger_filename = "triggeronce.dat";
		bool is_local = false;

		if(PelvivioFileHelpers.IsExisting(trigger_filename, is_local) == true)
		{
			System.Collections.Generic.Dictionary<string, object> flags = PelvivioFileHelpers.LoadDictionaryFromDisk(trigger_filename, is_local, false);
			return !flags.ContainsKey(flag);
		}

		return true;
	}
	
	/// <summary>
	/// Returns true only the first time a flag is seen and records it in triggeronce.dat; later
	/// calls return false. No flag is ever removed here.
	/// </summary>
	public static bool CheckSetTriggerOnce(string flag)
	{
		string trigger_filename = "triggeronce.dat";
		bool is_local = false;

		System.Collections.Generic.Dictionary<string, object> flags = new System.Collections.Generic.Dictionary<string, object>();
		if(PelvivioFileHelpers.IsExisting(trigger_filename, false) == true)
		{
			flags = PelvivioFileHelpers.LoadDictionaryFromDisk(trigger_filename, is_local, false);
		}
		
		if(!flags.ContainsKey(flag))
		{	
			flags.Add(flag, true);
			PelvivioFileHelpers.SaveDictionaryToDisk(trigger_filename, flags, is_local, false);
			return true;
		}
		else
		{
			return false;
		}
	}
}
