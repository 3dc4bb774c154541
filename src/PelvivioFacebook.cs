/*
 * Connects the game to Facebook and to the game backend, keeping all state in static fields shared
 * by every caller. Update probes a web connection with exponential backoff and calls FB.Init only
 * after a probe succeeds. Once the player is logged in, it fetches the profile and friend list and
 * sends the ids of friends flagged as installed to the backend. From the backend's reply it builds
 * FBUserData records with star totals and highest level, adds the player and sorts them by stars.
 * Each FBUserData requests its own picture, and FBUserImageProvider copies that picture into a
 * RawImage when it arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Pelvivio.JSON;

public class PelvivioFacebook : MonoBehaviour
{
	/// <summary>
	/// Comma-separated scope string passed to FB.Login by LoginToFacebook.
	/// </summary>
	public const string LoginPermissions = "public_profile,user_friends,publish_actions";

	/// <summary>
	/// Binds one RawImage to one FBUserData. The image shows the current texture at once, which
	/// stays null until the picture arrives, and is updated from the picture callback. Call Destroy
	/// when finished, because until then the user's callback list keeps a reference to this
	/// provider and its image.
	/// </summary>
	public class FBUserImageProvider
	{
		readonly RawImage m_Image;
		readonly FBUserData m_User;
		
		public FBUserImageProvider(RawImage image, FBUserData user)
		{
			m_Image = image;
			m_User = user;
			m_Image.texture = m_User.ProfileTexture;
			m_User.AddOnReceivedProfilePictureCallback (OnReceivedProfilePicture);
		}

		public void Destroy()
		{
			m_User.RemoveOnReceivedProfilePictureCallback (OnReceivedProfilePicture);
		}
		
		public void OnReceivedProfilePicture(FBUserData user_data)
		{
			m_Image.texture = user_data.ProfileTexture;
		}
	}

	/// <summary>
	/// Friend or player record. Only the star count can change after construction, through
	/// SetStars; the id, name and level are fixed.
	/// </summary>
	public class FBUserData
	{
		public delegate void OnReceivedProfilePicture(FBUserData user);
		
		readonly string m_Id;
		readonly string m_Name;
		Texture2D m_ProfilePicture;
		int m_StarCount;
		readonly int m_LevelNumber;
		/// <summary>
		/// Listeners run in registration order each time a non-null picture arrives. A delegate
		/// added twice is called twice.
		/// </summary>
		List<PelvivioFacebook.FBUserData.OnReceivedProfilePicture> m_ProfilePictureReceivedCallbacks = new List<PelvivioFacebook.FBUserData.OnReceivedProfilePicture>();
		
		public FBUserData (string id, string name, int star_count, int current_level)
		{
			m_Id = id;
			m_Name = name;
			m_LevelNumber = current_level;
			m_StarCount = star_count;

			// Starts a 64x64 profile picture request as soon as the record is constructed, so
			// ProfileTexture is null until OnReceiveProfilePicture runs.
			FB.API("/" + m_Id + "/picture?type=large&width=64&height=64", Facebook.HttpMethod.GET, OnReceiveProfilePicture);
		}
		
		public Texture2D ProfileTexture
		{
			get
			{
				return m_ProfilePicture;
			}
		}
		
		public string Name
		{
			get
			{
				return m_Name;
			}
		}
		
		public int StarCount
		{
			get
			{
				return m_StarCount;
			}
		}
		
		public string Id
		{
			get
			{
				return m_Id;
			}
		}

		public int CurrentLevel
		{
			get
			{
				return m_LevelNumber;
			}
		}

		public void AddOnReceivedProfilePictureCallback(OnReceivedProfilePicture callback)
		{
			m_ProfilePictureReceivedCallbacks.Add (callback);
		}

		public void RemoveOnReceivedProfilePictureCallback(OnReceivedProfilePicture callback)
		{
			m_ProfilePictureReceivedCallbacks.Remove (callback);
		}
		
		public void SetStars(int new_star_count)
		{
			m_StarCount = new_star_count;
		}
		
		void OnReceiveProfilePicture(FBResult response)
		{
			// A response without a texture keeps the old picture and notifies no listener.
			if(response.Texture != null)
			{
				m_ProfilePicture = response.Texture;
				
				// Listeners must not add or remove callbacks on this user while being notified,
				// because the list is being enumerated with foreach.
				foreach(PelvivioFacebook.FBUserData.OnReceivedProfilePicture callback in m_ProfilePictureReceivedCallbacks)
				{
					callback(this);
				}
			}
		}

		public override string ToString()
		{
			return string.Format ("{0} = {1}, StarCount = {2}, Level Reached = {3}", m_Id, m_Name, m_StarCount, m_LevelNumber);
		}
	}
	
	#region Members
	/// <summary>
	/// Assigned only in OnGetPelvivioFriendDataSuccess and null before that; the same object is
	/// also placed in m_FriendsData.
	/// </summary>
	static FBUserData m_UserData;
	static FBUserData[] m_FriendsData;
	
	/// <summary>
	/// Raw /me response holding id, name and friends. It is kept so OnGetPelvivioFriendDataSuccess
	/// can read the player's id and name when the backend replies later.
	/// </summary>
	static Dictionary<string, object> ms_FacebookUserData;
	/// <summary>
	/// Maps Facebook id to name for installed friends only; the backend's reply is filtered against
	/// this map.
	/// </summary>
	static Dictionary<string, string> ms_FacebookIDToNameMap;

	public static bool FacebookAttached
	{
		get
		{
			// True only when the SDK is initialised, logged in and holds a non-empty access token.
			return FB.IsInitialized && FB.IsLoggedIn && FB.AccessToken != null && FB.AccessToken.Length > 0;
		}
	}

	public static FBUserData PlayerUserData
	{
		get
		{
			return m_UserData;
		}
	}

	public static FBUserData[] Friends
	{
		get
		{
			return m_FriendsData;
		}
	}

	/// <summary>
	/// Linear search by id. Returns null before friends are loaded or when no id matches; because
	/// the player's record is in the list, the player's own id also matches.
	/// </summary>
	public static FBUserData FindFriend(string id)
	{
		if( m_FriendsData != null )
		{
			foreach( FBUserData f in m_FriendsData)
			{
				if( f.Id == id )
					return f;
			}
		}
		return null;
	}
	#endregion								Members

	#region AppLinks
	/// <summary>
	/// One app link host record. Every field defaults to an empty string so FillForm and the
	/// constructor can test Length directly.
	/// </summary>
	public class AppLinkInfo
	{
		public string Id;
		public string Name;
		public string Ios;
		public string IPhone;
		public string IPad;
		public string Android;
		public string WindowsPhone;
		public string Web;

		public AppLinkInfo()
		{
			Id = Name = Ios = IPhone = IPad = Android = WindowsPhone = Web = string.Empty;
		}

		/// <summary>
		/// Copies each known key that is present in the item; absent keys keep their empty default.
		/// </summary>
		public AppLinkInfo(Dictionary<string,object> items) : this()
		{
			if( items.ContainsKey("id") ) Id = items["id"] as string;
			if( items.ContainsKey("name") ) Name = items["name"] as string;
			if( items.ContainsKey("ios") ) Ios = items["ios"] as string;
			if( items.ContainsKey("iphone") ) IPhone = items["iphone"] as string;
			if( items.ContainsKey("ipad") ) IPad = items["ipad"] as string;
			if( items.ContainsKey("android") ) Android = items["android"] as string;
			if( items.ContainsKey("windows_phone") ) WindowsPhone = items["windows_phone"] as string;
			if( items.ContainsKey("web") ) Web = items["web"] as string;
			if( Id.Length > 0 && Name.Length > 0 )
				Debug.LogBraroza("AppLinkInfo.AppLinkInfo: " + Id + " / " + Name);
		}

		/// <summary>
		/// Adds only non-empty fields. Id is left out because UpdateAppLink puts it in the request
		/// path instead.
		/// </summary>
		public void FillForm(WWWForm wwwForm)
		{
			if( Name.Length > 0 ) wwwForm.AddField("name", Name);
			if( Ios.Length > 0 ) wwwForm.AddField("ios", Ios);
			if( IPhone.Length > 0 ) wwwForm.AddField("iphone", IPhone);
			if( IPad.Length > 0 ) wwwForm.AddField("ipad", IPad);
			if( Android.Length > 0 ) wwwForm.AddField("android", Android);
			if( WindowsPhone.Length > 0 ) wwwForm.AddField("windows_phone", WindowsPhone);
			if( Web.Length > 0 ) wwwForm.AddField("web", Web);
		}
	};

	/// <summary>
	/// Cleared and refilled by OnApplinksReceived on every response.
	/// </summary>
	static List<AppLinkInfo> _appLinkInfos = new List<AppLinkInfo>();
	public static List<AppLinkInfo> AppLinkInfos
	{
		get
		{
			return _appLinkInfos;
		}
	}
	#endregion								AppLinks

	#region Facebook Permissions
	/// <summary>
	/// Maps permission name to a granted flag and is rebuilt by OnPermissions.
	/// </summary>
	static Dictionary<string, bool> _permissions = new Dictionary<string, bool>();
	public static Dictionary<string, bool> Permissions
	{
		get
		{
			return _permissions;
		}
	}
	#endregion								Facebook Permissions

	#region PelvivioFriends integration
	/// <summary>
	/// Counts from the last friend response, reported to metrics on first connect.
	/// </summary>
	static int friends_count = 0;
	static int friends_installed_count = 0;
	
	/// <summary>
	/// Parses the response first so the counts sent to metrics come from this response.
	/// </summary>
	static void OnReceiveFriendDataFirstTime(FBResult response)
	{
		OnReceiveFriendData(response);
		PelvivioMetrics.TrackFacebookConnect(Player.MaxLevelReached.LevelNumber, friends_count, friends_installed_count);
	}

	static void OnReceiveFriendData(FBResult response)
	{
		if ((response.Error != null) && (response.Error.Length > 0))
		{
			Debug.LogError("Error requesting friend data: " + response.Error);
		}
		else
		{
			ms_FacebookUserData = Json.Deserialize(response.Text) as Dictionary<string, object>;
			
			Debug.Log ("Player: " + m_UserData);
			
			// Without the friends permission the response has no friends key, so no backend call
			// is made and the friend list keeps its previous value.
			if (!ms_FacebookUserData.ContainsKey("friends"))
			{
				Debug.LogWarning("Friends permission not granted!");
			}
			else
			{
				Dictionary<string, object> friends = ms_FacebookUserData["friends"] as Dictionary<string, object>;
				List<object> userData = friends["data"] as List<object>;
				
				List<string> appInstalledFriends = new List<string>();
				ms_FacebookIDToNameMap = new Dictionary<string, string>();
				foreach (Dictionary<string, object> f in userData)
				{
					// A missing installed key counts as not installed.
					bool installed = f.ContainsKey ("installed") && (bool)f ["installed"];
					if( installed )
					{
						string fb_id = f ["id"] as string;
						appInstalledFriends.Add (fb_id);
						ms_FacebookIDToNameMap[fb_id] = f["name"] as string;
					}
				}
				// Counts all friends but passes only installed ones on. For example, 10 friends
				// with 3 installed give friends_count 10 and friends_installed_count 3.
				friends_count = userData.Count;
				friends_installed_count = appInstalledFriends.Count;
	
				var parameters = new Dictionary<string, object>();
				parameters.Add("social_ids", appInstalledFriends);
				// Asks the backend for stored data on the installed friends; the reply is handled
				// in OnGetPelvivioFriendDataSuccess.
				PelvivioBackend.Call ("getFriends?fields=data", parameters, OnGetPelvivioFriendDataSuccess, OnGetPelvivioFriendDataFailed);
			}
		}
	}
	
	static void OnGetPelvivioFriendDataSuccess(PelvivioBackend.Response response)
	{
		Debug.Log (response.RawText);

		Dictionary<string, object> deserialized_response = response.Deserialize ();
		// A reply without data leaves the previous friend list and player record as they are.
		if( deserialized_response == null || !deserialized_response.ContainsKey ("data") )
		{
			return;
		}

		Dictionary<string, object> data = deserialized_response["data"] as Dictionary<string, object>;
		// One slot more than the backend returned so the logged-in player can be appended last;
		// only friends found in the name map fill slots, and the array is cut to the filled ones.
		m_FriendsData = new FBUserData[data.Count + 1 /* add us (logged in player) */];

		int i = 0;
		foreach(KeyValuePair<string, object> kv in data)
		{
			string social_id = kv.Key;
			string name;
			Dictionary<string, object> friend_data = kv.Value as Dictionary<string, object>;

			// Ids that are not in the name map are skipped and take no slot, so i counts only the
			// friends added.
			if( ms_FacebookIDToNameMap.TryGetValue(social_id, out name ) )
			{
				int starCount = 0;
				int levelNumber = -1;
				// scores maps a level index to a star count. The stars are summed and the highest
				// index is kept, and the level is that index plus 1. For example,
				// {"0":3,"1":2,"4":1} gives 6 stars and level 5; no scores gives 0 stars and level
				// 0.
				if( friend_data.ContainsKey ("scores") )
				{
					Dictionary<string, object> scores = friend_data["scores"] as Dictionary<string, object>;
					if (scores != null)
					{
						foreach (KeyValuePair<string, object> pair in scores)
						{
							// Each whole number arrives boxed as a long, so it is unboxed as long
							// before being narrowed to int.
							int stars = (int)(long)pair.Value;
							int levelIndex = int.Parse (pair.Key);
							if (levelIndex > levelNumber)
								levelNumber = levelIndex;
							starCount += stars;
						}
					}
				}
				int true_level_number = levelNumber + 1;
				m_FriendsData[i] = new FBUserData(social_id, name, starCount, true_level_number);
				Debug.Log ("Found " + m_FriendsData[i]);
				i++;
			}
		}

		// The player's record starts with 0 stars and level -1; UpdateScores sets its stars from
		// Player.StarCount.
		m_UserData = new FBUserData(ms_FacebookUserData["id"] as string, ms_FacebookUserData["name"] as string, 0, -1);
		Debug.Log ("We are " + m_UserData);
		m_FriendsData[i] = m_UserData;
		// For example, if the backend returns 5 entries and 3 match the map, the array has 6
		// slots. Slots 0 to 2 hold friends, slot 3 holds the player, and the array is resized to
		// 4.
		System.Array.Resize(ref m_FriendsData, i + 1);

		Player.SetFacebookUserData (m_UserData);
		UpdateScores ();

		// Listeners are notified only after the list is built and sorted.
		Pelvivio.Messaging.SendMessage("OnFriendDataRefreshed", null);
	}

	public static void UpdateScores()
	{
		// Requires a successful friend load first: m_UserData and m_FriendsData are only assigned
		// in OnGetPelvivioFriendDataSuccess.
		m_UserData.SetStars(Player.StarCount);

		// Sorts by stars in descending order, so the top scorer comes first. Array.Sort is not
		// stable, so tied entries can come out in any order.
		System.Array.Sort(m_FriendsData, (FBUserData user1, FBUserData user2) => { return user2.StarCount.CompareTo(user1.StarCount); } );
	}

	static void OnGetPelvivioFriendDataFailed(PelvivioBackend.Response response)
	{
		Debug.Log (response.Error);
	}

	static void OnFacebookLinkFailed (PelvivioBackend.Response response)
	{
		Debug.Log (response.Error);
	}

	/// <summary>
	/// The assert checks FacebookAttached, which RequestDataFromFacebook needs to avoid starting
	/// another login. The three Graph requests then run independently, and their callbacks can
	/// arrive in any order.
	/// </summary>
	static void OnFacebookLinkSuccessful(PelvivioBackend.Response response)
	{
		Pelvivio.Messaging.SendMessage("FacebookLoginSuccessful", null);

		Debug.Log (response.RawText);
		
		Pelvivio.Debug.Assert(FacebookAttached);

		bool first_time = true;
		RequestDataFromFacebook (first_time);
		
		RequestPermissions(OnPermissions);

		RequestAppLinks();
	}
	
	/// <summary>
	/// Clears the map first, so a null or unparsable response leaves no permissions. Only a data
	/// list with exactly one entry is read, and a value of 1 counts as granted.
	/// </summary>
	static void OnPermissions(FBResult result)
	{
		_permissions.Clear();
		
		if (result.Text != null)
		{
			Dictionary<string, object> response = Json.Deserialize(result.Text) as Dictionary<string, object>;
			if (response != null)
			{
				List<object> data = response["data"] as List<object>;
				if( data != null && data.Count == 1 )
				{
					Dictionary<string,object> permissions = data[0] as Dictionary<string, object>;
					foreach(KeyValuePair<string, object> p in permissions)
					{
						_permissions.Add (p.Key, (long)p.Value == 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends the first-time message before running the shared success path.
	/// </summary>
	static void OnFacebookLinkSuccessfulFirstTime(PelvivioBackend.Response response)
	{
		Pelvivio.Messaging.SendMessage("FacebookLoginSuccessfulFirstTime", null);
		OnFacebookLinkSuccessful(response);
	}

		
	/// <summary>
	/// first_time selects the callback that also reports the connect to metrics. When the player is
	/// not attached, this starts a login, and a successful link comes back here through the link
	/// callbacks.
	/// </summary>
	static void RequestDataFromFacebook(bool first_time)
	{
		if (FacebookAttached)
		{
			if( first_time )
				FB.API("/me?fields=id,name,friends.fields(id,name,installed)", Facebook.HttpMethod.GET, OnReceiveFriendDataFirstTime);
			else
				FB.API("/me?fields=id,name,friends.fields(id,name,installed)", Facebook.HttpMethod.GET, OnReceiveFriendData);
		}
		else
		{
			LoginToFacebook();
		}
	}
	#endregion								PelvivioFriends integration

	#region Links and Deep Links
	static void RequestDeepLink()
	{
		Debug.LogBraroza("PelvivioFacebook.RequestDeepLink");
		FB.GetDeepLink(OnDeepLink);
	}

	static void OnDeepLink(FBResult response)
	{
		Debug.LogBraroza("PelvivioFacebook.OnDeepLink");
		if( response != null && response.Text != null )
		{
			Debug.LogBraroza("PelvivioFacebook.OnDeepLink: " + response.Text);
			Dictionary<string, object> dict = Json.Deserialize(response.Text) as Dictionary<string, object>;
			if (dict != null)
			{
				List<object> data = dict["data"] as List<object>;
				if (data != null)
				{
				}
			}
		}
		else
		{
			Debug.LogBraroza("PelvivioFacebook.OnDeepLink: empty");
		}
	}
	#endregion								Links and Deep Links

	#region Facebook Initialisation
	/// <summary>
	/// FB.Init calls this. If a saved login is already valid, it refreshes the backend session and
	/// reloads friend data without the first-time metrics.
	/// </summary>
	static void OnFacebookInitialised()
	{
		Pelvivio.Messaging.SendMessage("FacebookInitialised", null);
		
		// initialised but doesn't automatically log in (triggers logged in cb)
		if( FacebookAttached )
		{
			PelvivioBackend.UpdateSession();

			bool first_time = false;
			RequestDataFromFacebook (first_time);
		}
	}
	#endregion								Facebook Initialisation

	#region AppLinks

	/// <summary>
	/// The access token is the app id and the app secret joined by a vertical bar, sent together
	/// with the link fields.
	/// </summary>
	static WWWForm AppLinkToWWWForm(AppLinkInfo info, string appSecret)
	{
		WWWForm wwwForm = new WWWForm();
		info.FillForm(wwwForm);
		string accessToken = FB.AppId + "|" + appSecret;
		wwwForm.AddField("access_token", accessToken);
		return wwwForm;
	}

	/// <summary>
	/// Posts to the host's own id, so info.Id must be set. CreateAppLink posts to the app's host
	/// collection instead and needs no id.
	/// </summary>
	public static void UpdateAppLink(AppLinkInfo info, string appSecret, Facebook.FacebookDelegate resultDelegate)
	{
		string query = string.Format("/{0}", info.Id);
		FB.API(query, Facebook.HttpMethod.POST, resultDelegate, AppLinkToWWWForm(info, appSecret));
	}

	public static void CreateAppLink(AppLinkInfo info, string appSecret, Facebook.FacebookDelegate resultDelegate)
	{
		FB.API("app/app_link_hosts", Facebook.HttpMethod.POST, resultDelegate, AppLinkToWWWForm(info, appSecret));
	}

	static void AppLinkCreated(FBResult result)
	{
	}

	/// <summary>
	/// Publishes a custom action. The object is JSON whose title is the first level's localised
	/// text, or that level's id when no text exists, and it is posted under the objectType field.
	/// </summary>
	public static void PostToWall(string actionType, string objectType, Facebook.FacebookDelegate resultDelegate)
	{
		WWWForm form = new WWWForm();
		string text = PelvivioGUIText.GetLocalisedText(Configure.Levels[0].Id);
		string title = (text == null)? Configure.Levels[0].Id : text;
		Dictionary<string, object> wallDataDict = new Dictionary<string, object> {{"app_id", FB.AppId}, {"image", "http://game.example/images/logo.png"},{"type", "rumblecity:" + objectType},{"title", title}};
		string wallData = Json.Serialize(wallDataDict);
		form.AddField(objectType, wallData);
		FB.API("me/rumblecity:" + actionType, Facebook.HttpMethod.POST, resultDelegate, form);
	}
		
	static void RequestAppLinks()
	{
		FB.API("/app/app_link_hosts", Facebook.HttpMethod.GET, OnApplinksReceived);
	}

	/// <summary>
	/// Clears the list first, so a failed response leaves it empty; items without an id are
	/// skipped.
	/// </summary>
	static void OnApplinksReceived(FBResult response)
	{   
		_appLinkInfos.Clear();
		if (response.Text != null)
		{
			Dictionary<string, object> dict = Json.Deserialize(response.Text) as Dictionary<string, object>;
			if (dict != null)
			{
				List<object> items = dict["data"] as List<object>;
				if (items != null)
				{
					foreach (Dictionary<string, object> item in items)
					{
						if (item.ContainsKey("id"))
						{
							_appLinkInfos.Add(new AppLinkInfo(item));
						}
					}
				}
			}
		}
	}	
	#endregion								AppLinks

	static List<Selectable> ms_AllActiveOnPauseSelectables = new List<Selectable>();
	/// <summary>
	/// Passed to FB.Init. While the SDK hides the game, it disables every enabled Selectable and
	/// remembers it; when the game is shown again, it re-enables only those, so controls that were
	/// already disabled stay disabled.
	/// </summary>
	static void OnFacebookHideUnity(System.Boolean is_game_shown)
	{
		if( !is_game_shown )
		{
			ms_AllActiveOnPauseSelectables.Clear();
			foreach(Selectable s in Selectable.allSelectables)
			{
				if( s.enabled )
				{
					ms_AllActiveOnPauseSelectables.Add (s);
					s.enabled = false;
				}
			}
		} else
		{
			foreach(Selectable s in ms_AllActiveOnPauseSelectables)
			{
				s.enabled = true;
			}
			ms_AllActiveOnPauseSelectables.Clear();
		}
	}
	
	#region Components
	/// <summary>
	/// Backoff timer driven by Update; setting it to null after a successful probe stops all
	/// further retries.
	/// </summary>
	static PelvivioBackend.RetryWithExponentialBackoff m_FacebookConnectRetry = new PelvivioBackend.RetryWithExponentialBackoff();
	static string m_TestConnectionURL = "http://www.facebook.com";
	/// <summary>
	/// Probe request in flight; while it is non-null, the backoff timer is not advanced.
	/// </summary>
	static WWW m_TestConnection = null;
	
	void Awake()
	{
		m_FacebookConnectRetry = new PelvivioBackend.RetryWithExponentialBackoff();
	}
	
	void Update()
	{
		if (m_FacebookConnectRetry != null && m_TestConnection == null)
		{
			m_FacebookConnectRetry.Update(Time.deltaTime);
			if (m_FacebookConnectRetry.ReadyToRetry)
			{
				m_TestConnection = new WWW(m_TestConnectionURL);
			}
		}
		
		if (m_TestConnection != null && m_TestConnection.isDone)
		{
			// A probe with no error means the network is reachable. The SDK is initialised once
			// and the component is disabled so Update stops running.
			if (m_TestConnection.error == null ||
			    m_TestConnection.error.Length == 0)
			{
				m_TestConnection = null;
				m_FacebookConnectRetry = null;
				FB.Init(OnFacebookInitialised, OnFacebookHideUnity);
				enabled = false;
			}
			else
			{
				// On failure, listeners are notified and the backoff lengthens the wait before the
				// next probe.
				Pelvivio.Messaging.SendMessage("FacebookConnectionNotFoundYet", null);
				m_FacebookConnectRetry.OnRetryFailed();
				m_TestConnection = null;
			}
		}
	}

	#endregion								Components

	#region PelvivioInterface
	/// <summary>
	/// Login callback. The token is linked with the backend only if the login left the player
	/// attached, and a successful link runs the first-time path.
	/// </summary>
	static void ConnectedToFacebook(FBResult result)
	{
		if (FacebookAttached)
		{
			PelvivioBackend.LinkSocialNetworkAccount("FACEBOOK", FB.AccessToken, OnFacebookLinkSuccessfulFirstTime, OnFacebookLinkFailed);
		}
	}
	
	public static void RequestPermissions(Facebook.FacebookDelegate resultDelegate)
	{
		FB.API("/me/permissions", Facebook.HttpMethod.GET, resultDelegate);
	}

	/// <summary>
	/// Counts the entries in the "to" list of the request response; the result is 0 when the text
	/// is null or unparsable, or when the list is missing.
	/// </summary>
	public static int GetRecipientCount(FBResult response_result)
	{
		int count = 0;
		if (response_result.Text != null)
		{
			Dictionary<string, object> dict = Json.Deserialize(response_result.Text) as Dictionary<string, object>;
			if (dict != null && dict.ContainsKey("to"))
			{
				List<object> items = dict["to"] as List<object>;
				if( items != null)
					count = items.Count;
			}
		}
		return count;
	}

	static void FriendsInvitedCallback (FBResult result)
	{
		int recipient_count = GetRecipientCount(result);
		PelvivioMetrics.TrackFacebookRequest ("invite_friends", recipient_count);
	}

	public static void InviteFriends()
	{
		if( FacebookAttached )
		{
			// Recipient ids come from the loaded list, which also holds the player's record;
			// before the list loads, the array is empty.
			string[] friend_ids = new string[ Friends != null ? Friends.Length : 0];
			for( int i = 0; i < friend_ids.Length; ++i )
				friend_ids[i] = Friends[i].Id;

			FB.AppRequest(
				"Play Rumble City!", // message
				null,
				null,
				friend_ids,
				0,
				string.Empty,
				"Invite Friends!", // title
				FriendsInvitedCallback
				);
		}
	}

	public static void LoginToFacebook()
	{
		if( !FacebookAttached )
		{
			// The login result goes to ConnectedToFacebook; nothing happens when the player is
			// already attached.
			FB.Login(LoginPermissions, ConnectedToFacebook);
		}
	}

	#endregion								PelvivioInterface
}
