/*
 * Queues HTTP POST calls to a JSON backend and drives them from ProcessRequests, which
 * PelvivioBackendProcessor calls every frame; a shared session key and network are kept in static
 * state. Call and CallNoSession only enqueue, and each Request starts its WWW on its first Process
 * call, reports Busy until the WWW is done, then runs its callback. Session-required calls get the
 * game, network and session key merged into their parameters. A failing call can ask for renewal,
 * which UpdateSession starts as a separate session request that pauses the queue until it ends. A
 * failed session request backs off exponentially before the next attempt.
 */
#define PELVIVIO_DEBUG

using System;
using System.Collections.Generic;
using Pelvivio;
using Pelvivio.JSON;

public class PelvivioBackend
{
	/// <summary>
	/// Network ids sent as the "network" parameter and kept in m_CurrentNetwork;
	/// UpdateSessionRequest compares against the Amazon one.
	/// </summary>
	public const string SocialNetwork_UNITY = "UNITY";
	public const string SocialNetwork_AMAZON = "AMAZON";
	public const string SocialNetwork_GAMECENTER = "GAMECENTER";
	public const string SocialNetwork_FACEBOOK = "FACEBOOK";

	public delegate void ResponseCallback(Response response);

	/// <summary>
	/// Countdown between session attempts: it waits 2^n seconds, where n starts at 1 and grows with
	/// each failure, so 2 s, 4, 8, 16 and so on, until the 300 s cap takes over at n = 9 (512
	/// capped to 300).
	/// </summary>
	public class RetryWithExponentialBackoff
	{
		const float MaxWaitTime = 300.0f; // 5 minutes!
		private float m_WaitTime;
		private int m_RetryCount = 1;

		public RetryWithExponentialBackoff()
		{
			m_WaitTime = GetWaitTimeExp();
		}

		public bool ReadyToRetry
		{
			// Ready once Update has taken off more than the current wait; e.g. a 2 s wait fed 0.5
			// s per call is ready on the fifth call, when it reaches -0.5.
			get { return m_WaitTime < 0.0f; }
		}

		private float GetWaitTimeExp()
		{
			// N^(R)
			// R = (Retry)
			// N = (2)
			float wait_time = UnityEngine.Mathf.Pow(2.0f, m_RetryCount);

			return wait_time;
		}

		public void OnRetryFailed()
		{
			m_RetryCount++;

			// Restarts the countdown from the full new wait instead of adding to whatever time was
			// left.
			m_WaitTime = UnityEngine.Mathf.Min(MaxWaitTime, GetWaitTimeExp());
		}

		public void Update(float delta_time)
		{
			m_WaitTime -= delta_time;
		}
	}

	/// <summary>
	/// Wraps a finished WWW: a null Error means success, and only then is the body text kept.
	/// </summary>
	public class Response
	{
		readonly string m_Error;
		readonly string m_Text;

		/// <summary>
		/// Used by ForceFailure for requests dropped before being sent; IsOK is false and RawText
		/// is null.
		/// </summary>
		public Response()
		{
			m_Error = "Forced Failure";
		}

		public Response(UnityEngine.WWW request)
		{
			m_Error = request.error;
			if (m_Error == null)
			{
				m_Text = request.text;
			}
		}

		public bool IsOK
		{
			get
			{
				return (m_Error == null);
			}
		}

		public string Error
		{
			get { return m_Error; }
		}

		public string RawText
		{
			get { return m_Text; }
		}

		/// <summary>
		/// Parses the text and then, recursively, every string value inside an object or list, so
		/// JSON sent as a string field comes back as nested objects; e.g. {"data":"[1,2]"} yields
		/// data as a list, while a value such as "abc" that does not parse to an object or list
		/// stays as its text. Parse exceptions are swallowed and handled like any other
		/// non-container result.
		/// </summary>
		object Deconstruct(string json_text)
		{
			object ret = null;
			try
			{
				ret = Json.Deserialize(json_text);
			}
			catch (Exception)
			{
				ret = null;
			}

			if (ret is Dictionary<string, object>)
			{
				Dictionary<string, object> current = (Dictionary<string, object>) ret;
				// Keys are copied first because assigning current[key] while enumerating Keys
				// would invalidate the enumerator.
				string[] keys = new string[current.Keys.Count];
				current.Keys.CopyTo(keys, 0);
				foreach (string key in keys)
				{
					string key_value = current[key] as string;
					if (key_value != null)
					{
						current[key] = Deconstruct(key_value);
					}
				}
			}
			else if (ret is List<object>)
			{
				List<object> current = (List<object>) ret;
				for (int i = 0; i < current.Count; ++i)
				{
					string current_value = current[i] as string;
					if (current_value != null)
					{
						current[i] = Deconstruct(current_value);
					}
				}
			}
			else
			{
				// Only an object or a list is taken from the text; anything else stays the text it came as.
				ret = json_text;
			}

			return ret;
		}

		/// <summary>
		/// Null when the body's top level is not a JSON object.
		/// </summary>
		public Dictionary<string, object> Deserialize()
		{
			object obj = Deconstruct(m_Text);
			Dictionary<string, object> ret = obj as Dictionary<string, object>;
			return ret;
		}

		/// <summary>The reply's "data" field; null when the reply is no object or holds none.</summary>
		public object Data()
		{
			Dictionary<string, object> reply = Deserialize();
			object data = null;
			if (reply != null)
			{
				reply.TryGetValue("data", out data);
			}
			return data;
		}
	}

	/// <summary>
	/// One backend call: holds its parameters and callbacks, owns its WWW while that is in flight,
	/// and counts failed attempts across resends.
	/// </summary>
	class Request
	{
		const string BaseUrl = "https://backend.example/_ah/api/entity/v1/";
		/// <summary>
		/// A session-required call that fails is resent once after a session renewal; its second
		/// failure is final.
		/// </summary>
		const int MaxRetries = 1;

		readonly string m_OverrideBaseURL;
		/// <summary>
		/// Shared by every request and filled once by the static constructor.
		/// </summary>
		static readonly Dictionary<string, string> Header;

		readonly string m_FunctionCall;
		readonly Dictionary<string, object> m_FunctionCallParameters;

		readonly string m_OverrideFunctionCallParameters;

		readonly ResponseCallback m_SuccessCallback;
		readonly ResponseCallback m_FailureCallback;

		UnityEngine.WWW m_Request;

		int m_RetryCount;

		/// <summary>
		/// True only for the dictionary constructor; string-parameter requests, session requests
		/// among them, are sent as-is and never ask for renewal.
		/// </summary>
		readonly bool m_SessionRequired;

		public enum ProcessResult
		{
			Busy,
			Finished_OK,
			Finished_Request_Session_Renewal_Retry,
			Finished_Error
		}
		public Request(string function_call
			, Dictionary<string, object> function_call_parameters = null
			, ResponseCallback success_callback = null
			, ResponseCallback failure_callback = null
            , string override_base_url = null
            )
		{
			m_SessionRequired = true;

			m_SuccessCallback = success_callback;
			m_FailureCallback = failure_callback;

			m_FunctionCall = function_call;
			// Null parameters become an empty dictionary, so Process always has one to add the
			// game and session fields to.
			m_FunctionCallParameters = function_call_parameters != null ? function_call_parameters : new Dictionary<string, object>();
			m_OverrideFunctionCallParameters = null;
            m_OverrideBaseURL = override_base_url;
		}

		public Request(string function_call
		               , string function_call_parameters
		               , ResponseCallback success_callback = null
		               , ResponseCallback failure_callback = null
		               , string override_base_url = null
		               )
		{
			m_SessionRequired = false;

			m_SuccessCallback = success_callback;
			m_FailureCallback = failure_callback;

			m_FunctionCall = function_call;
			m_FunctionCallParameters = null;

			m_OverrideFunctionCallParameters = function_call_parameters;
			m_OverrideBaseURL = override_base_url;
		}

		static Request()
		{
			Header = new Dictionary<string, string>();
			Header.Add("Content-Type", "application/json");
		}

		public bool SessionRequired
		{
			get { return m_SessionRequired; }
		}

		public void ForceFailure()
		{
			if (m_FailureCallback != null)
			{
				m_FailureCallback(new Response());
			}
		}

		/// <summary>
		/// Called once per frame: the first call, and the first call after a failure, builds and
		/// starts the POST, and later calls poll it. The result tells the caller whether to keep
		/// the request, drop it, or renew the session for it.
		/// </summary>
		public ProcessResult Process()
		{
			ProcessResult ret = ProcessResult.Busy;
			if (m_Request == null)
			{
				if (m_OverrideFunctionCallParameters != null)
				{
					UnityEngine.Debug.Log("Request: " + m_FunctionCall);
					byte[] rawData = System.Text.Encoding.UTF8.GetBytes(m_OverrideFunctionCallParameters);
					m_Request = new UnityEngine.WWW((m_OverrideBaseURL == null ? BaseUrl : m_OverrideBaseURL) + m_FunctionCall, rawData, Header);
				}
				else
				{
					// The dictionary is filled in place, so a resend after renewal overwrites
					// sessn_key with the new key, while a network set by the caller or by an
					// earlier attempt is kept.
					m_FunctionCallParameters["game"] = PelvivioBackend.m_Game;
					if ((PelvivioBackend.m_CurrentNetwork != null) && (!m_FunctionCallParameters.ContainsKey("network")))
					{
						m_FunctionCallParameters["network"] = PelvivioBackend.m_CurrentNetwork;
					}

					if ((PelvivioBackend.m_CurrentSessionKey != null))
					{
						m_FunctionCallParameters["sessn_key"] = PelvivioBackend.m_CurrentSessionKey;
					}

					string parameters_json = Json.Serialize(m_FunctionCallParameters);
                    UnityEngine.Debug.Log("Request: " + m_FunctionCall);
					byte[] rawData = System.Text.Encoding.UTF8.GetBytes(parameters_json);
					m_Request = new UnityEngine.WWW((m_OverrideBaseURL == null ? BaseUrl : m_OverrideBaseURL) + m_FunctionCall, rawData, Header);
				}
			}

			if (m_Request.isDone)
			{
				Response response = new Response(m_Request);
				// Response has already copied the error and text, so the WWW can be disposed here.
				m_Request.Dispose();
				if (response.IsOK)
				{
					Dictionary<string, object> response_dict = response.Deserialize();

					if (response_dict != null)
					{
						if (response_dict.ContainsKey ("sessn_key"))
						{
							// A reply carrying sessn_key replaces the shared key for all later
							// calls; a value that is not a string sets it to null.
							PelvivioBackend.m_CurrentSessionKey = response_dict ["sessn_key"] as string;
						}

						if (response_dict.ContainsKey ("data"))
						{
							// For session and account-link calls the "data" field is the new key,
							// and the network comes from this request's parameters when it has
							// them; string-parameter requests have none, so their success
							// callbacks set the network instead.
							if (m_FunctionCall.StartsWith ("getSession") || m_FunctionCall.StartsWith ("linkUserAccounts"))
							{
								PelvivioBackend.m_CurrentSessionKey = response_dict ["data"] as string;
								if ((m_FunctionCallParameters != null) && m_FunctionCallParameters.ContainsKey ("network"))
								{
									PelvivioBackend.m_CurrentNetwork = m_FunctionCallParameters ["network"] as string;
								}

								UnityEngine.Debug.Log ("New session key for network " + PelvivioBackend.m_CurrentNetwork);
							}
						}
					}

					if (m_SuccessCallback != null)
					{
						m_SuccessCallback(response);
					}

					ret = ProcessResult.Finished_OK;
				}
				else
				{
					// Clearing the WWW makes the next Process call send the request again.
					m_Request = null;
					++m_RetryCount;
					// Example with MaxRetries 1: on a session-required call the first failure
					// gives count 1 and asks for renewal, and the second gives 2 and reports
					// failure.
					if ((m_SessionRequired == false) || (PelvivioBackend.m_SessionRequest == this) || (m_RetryCount > MaxRetries))
					{
						// Session request error, don't retry
						if (m_FailureCallback != null)
						{
							m_FailureCallback(response);
						}

						ret = ProcessResult.Finished_Error;
					}
					else
					{
						// The request stays queued; ProcessRequests starts a session request, and
						// a later Process call resends this one.
						ret = ProcessResult.Finished_Request_Session_Renewal_Retry;
					}
				}
			}

			return ret;
		}
	}

	/// <summary>
	/// Set by Startup and sent as "game" by every session-required call, so Startup must run before
	/// any request is processed.
	/// </summary>
	private static string m_Game;

	private static List<Request> m_Requests = new List<Request>();

	/// <summary>
	/// The session request in flight; while it is set, ProcessRequests drives only it and leaves
	/// the queue untouched.
	/// </summary>
	private static Request m_SessionRequest = null;
	/// <summary>
	/// Null until a session attempt fails or the queue is dropped for lack of a key; only a
	/// successful session request sets it back to null.
	/// </summary>
	private static RetryWithExponentialBackoff m_Retry = null;

	/// <summary>
	/// Null means no session: queued session-required requests then wait or are failed by
	/// ProcessRequests.
	/// </summary>
	private static string m_CurrentSessionKey;
	private static string m_CurrentNetwork;


	public static void Startup(string game_name)
	{
		Pelvivio.Debug.Assert(m_Game == null, "PelvivioBackend::Startup already called!");

		m_Game = game_name;
		m_CurrentNetwork = null;
		m_CurrentSessionKey = null;
	}

	private static void OnFacebookSessionRequestSuccess(Response response)
	{
		// Data() parses the body again; the key is the reply's "data" string, or null if that is
		// missing or not a string.
		m_CurrentSessionKey = response.Data() as string;
		m_CurrentNetwork = SocialNetwork_FACEBOOK;
		UnityEngine.Debug.Log ("Session request succeeded: " + m_CurrentNetwork);
	}

	private static void OnAmazonSessionRequestSuccess(Response response)
	{
		m_CurrentSessionKey = response.Data() as string;
		m_CurrentNetwork = SocialNetwork_AMAZON;
		UnityEngine.Debug.Log ("Session request succeeded: " + m_CurrentNetwork);
	}

	private static void OnGameCenterSessionRequestSuccess(Response response)
	{
		m_CurrentSessionKey = response.Data() as string;
		m_CurrentNetwork = SocialNetwork_GAMECENTER;
		UnityEngine.Debug.Log ("Session request succeeded: " + m_CurrentNetwork);
	}

	private static void OnUnitySessionRequestSuccess(Response response)
	{
		m_CurrentSessionKey = response.Data() as string;
		m_CurrentNetwork = SocialNetwork_UNITY;
		UnityEngine.Debug.Log ("Session request succeeded: " + m_CurrentNetwork);
	}

	private static void OnSessionRequestFailure(Response response)
	{
		UnityEngine.Debug.LogWarning("Session request failed: " + response.RawText);
		// With no key, queued session-required requests are failed on the next ProcessRequests
		// pass unless a no-session request is also queued.
		m_CurrentSessionKey = null;
	}

	public static string GetUnityUserId()
	{
		return "unity." + UnityEngine.SystemInfo.deviceUniqueIdentifier + "." + System.Environment.UserName;
	}

	private static string CreateUnitySessionRequestParameters()
	{
        // The braces go in as arguments {0} and {4} because literal braces in a format string
        // would need escaping; e.g. game "g" gives
        // {"game":"g","network":"UNITY","token":"unity.…"}.
        return string.Format(@"{0}""game"":""{1}"",""network"":""{2}"",""token"":""{3}""{4}", "{", m_Game, SocialNetwork_UNITY, GetUnityUserId(), "}");
	}

	private static string CreateFacebookSessionRequestParameters()
	{
		return string.Format(@"{0}""game"":""{1}"",""network"":""{2}"",""token"":""{3}""{4}", "{", m_Game, SocialNetwork_FACEBOOK, FB.AccessToken, "}");
	}

	private static string CreateAmazonSessionRequestParameters()
	{
		return string.Format(@"{0}""game"":""{1}"",""network"":""{2}"",""token"":""{3}""{4}", "{", m_Game, SocialNetwork_AMAZON, PelvivioAmazonLogin.AccessToken, "}");
	}

	private static string CreateGameCenterSessionRequestParameters()
	{
		return string.Format(@"{0}""game"":""{1}"",""network"":""{2}"",""token"":""{3}""{4}", "{", m_Game, SocialNetwork_GAMECENTER, UnitySocialServices.AccessToken, "}");
	}

	public static void LinkSocialNetworkAccount(string social_network_id, string access_token, ResponseCallback link_successful, ResponseCallback link_failed)
	{
		string function_call = "linkUserAccounts?fields=data";
		Dictionary<string, object> parameters = new Dictionary<string, object>();

		parameters.Add ("network", social_network_id);
		parameters.Add ("token", access_token);

		// Queued as a session-required call; on success Process takes the reply's data as the new
		// session key and this call's network as the current one.
		Call(function_call, parameters, link_successful, link_failed);
	}

	/// <summary>
	/// Replaces any current session request with a new one, taking the first connected network in
	/// the order Facebook, Amazon, Unity social services (sent as GAMECENTER), and otherwise the
	/// device-based Unity id. It only creates the request; ProcessRequests sends it.
	/// </summary>
	public static void UpdateSession()
	{
		if (PelvivioFacebook.FacebookAttached)
		{
			m_SessionRequest = new Request("getSession?fields=data"
				, CreateFacebookSessionRequestParameters()
				, OnFacebookSessionRequestSuccess
				, OnSessionRequestFailure
                , null
                );
		}
		else if (PelvivioAmazonLogin.Connected)
		{
			m_SessionRequest = new Request("getSession?fields=data"
			   , CreateAmazonSessionRequestParameters()
			   , OnAmazonSessionRequestSuccess
			   , OnSessionRequestFailure
			);
		}
		else if (UnitySocialServices.Connected)
		{
			m_SessionRequest = new Request("getSession?fields=data"
			   , CreateGameCenterSessionRequestParameters()
			   , OnGameCenterSessionRequestSuccess
			   , OnSessionRequestFailure
			);
		}
		else
		{
			m_SessionRequest = new Request("getSession?fields=data"
				, CreateUnitySessionRequestParameters()
				, OnUnitySessionRequestSuccess
				, OnSessionRequestFailure
                , null
                );
		}
	}

	/// <summary>
	/// Only reports leftover requests; the queue and session state are left as they are.
	/// </summary>
	public static void Shutdown()
	{
		if (m_Requests.Count > 0)
		{
			UnityEngine.Debug.LogError("PelvivioBackend still has unprocessed requests!");
		}
	}

	/// <summary>
	/// Enqueues a session-required request; nothing is sent until ProcessRequests runs.
	/// </summary>
	public static void Call(string function_call
	                        , Dictionary<string, object> function_call_parameters = null
	                        , ResponseCallback success_callback = null
	                        , ResponseCallback failure_callback = null
                            , string override_base_url = null
	                        )
	{
		Request request = new Request(function_call, function_call_parameters, success_callback, failure_callback, override_base_url);

		m_Requests.Add(request);
	}

	/// <summary>
	/// The parameters are the finished JSON body, sent without game or session fields, and a
	/// failure is reported at once without renewal.
	/// </summary>
	public static void CallNoSession(string function_call
	                                 , string function_call_parameters
	                                 , ResponseCallback success_callback = null
	                                 , ResponseCallback failure_callback = null
                                     , string override_base_url = null
	                                 )
	{
		Request request = new Request(function_call, function_call_parameters, success_callback, failure_callback, override_base_url);

		m_Requests.Add(request);
	}

	/// <summary>
	/// Session requests use the string constructor, so a finished one is either Finished_OK or
	/// Finished_Error.
	/// </summary>
	static void UpdateSessionRequest()
	{
		Request.ProcessResult result = m_SessionRequest.Process();

		if (result == Request.ProcessResult.Finished_OK)
		{
			// Process success
			m_SessionRequest = null;
			m_Retry = null;
		}
		else if (result != Request.ProcessResult.Busy)
		{
			// Process error
			if ((m_CurrentNetwork != null) && (m_CurrentNetwork.Equals(SocialNetwork_AMAZON)))
			{
				PelvivioAmazonLogin.ResetAccessToken();
			}

			// The first failure starts a 2 s wait, and each later one doubles it up to 300 s.
			if (m_Retry == null)
			{
				// Create a retry!
				m_Retry = new RetryWithExponentialBackoff();
			}
			else
			{
				m_Retry.OnRetryFailed();
			}

			// Clearing the session request lets the queue run and lets ProcessRequests count the
			// backoff down.
			m_SessionRequest = null;
		}
	}

	/// <summary>
	/// A pending backoff counts down only while no session request is in flight, and starts one
	/// when it expires. After that, either the session request alone advances, or each queued
	/// request gets one Process call.
	/// </summary>
	public static void ProcessRequests()
	{
		if ((m_Retry != null) && (m_SessionRequest == null))
		{
			m_Retry.Update(UnityEngine.Time.deltaTime);
			if (m_Retry.ReadyToRetry)
			{
				UpdateSession();
			}
		}

		if (m_SessionRequest != null)
		{
			UpdateSessionRequest();
		}
		else
		{
			// The loop walks a copy because finished requests are removed from m_Requests during
			// the pass and callbacks may queue new ones; those run on a later frame.
			List<Request> removal_list = new List<Request>(m_Requests);

			if (removal_list.Count == 0)
			{
				return;
			}

			// If any no-session request is queued, the pass keeps running without a key, and
			// session-required requests are skipped instead of failed.
			bool got_a_non_session_request = false;
			foreach (Request request in removal_list)
			{
				if (request.SessionRequired == false)
				{
					got_a_non_session_request = true;
					break;
				}
			}

			foreach (Request request in removal_list)
			{
				if (request.SessionRequired)
				{
					if (m_CurrentSessionKey == null)
					{
						if (got_a_non_session_request)
						{
							continue;
						}

						// With no key and only session-required requests queued, the backoff is
						// armed and the whole queue is failed. The queue is cleared before the
						// failure callbacks run, so calls they enqueue survive.
						if (m_Retry == null)
						{
							m_Retry = new RetryWithExponentialBackoff();
						}

						m_Requests.Clear();
						foreach (Request failed_request in removal_list)
						{
							failed_request.ForceFailure();
						}

						removal_list.Clear();

						return;
					}
				}

				Request.ProcessResult result = request.Process();

				if ((result == Request.ProcessResult.Finished_OK) || (result == Request.ProcessResult.Finished_Error))
				{
					m_Requests.Remove(request);
				}
				else if (result == Request.ProcessResult.Finished_Request_Session_Renewal_Retry)
				{
					// Only one renewal starts per pass, even if several requests ask for it.
					if (m_SessionRequest == null)
					{
						UpdateSession();
					}
				}
			}


			removal_list.Clear();
		}
	}
}
