using Pelvivio.JSON;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class PelvivioMetrics : MonoBehaviour 
{
    // Queues metric events and posts them as JSON to a remote metrics server.
    // Failed posts stay in the queue and are retried with an exponential backoff.
    // Posts still pending when this object is destroyed are saved to disk and queued again on the next start.
    //
    // Example:
    //
    // PelvivioMetrics.TrackFacebookConnect(level.GetMaxOpenIndex(), friends.Count(), with_installs.Count());
    class MetricPost
    {
        /// <summary>
        /// Each metric name is appended to this base to form the endpoint URL.
        /// </summary>
        private const string BaseUrl = "https://metrics-backend.example/_ah/api/game_tracking/v1/";
        private static readonly Dictionary<string, string> Header = new Dictionary<string, string> {{"Content-Type", "application/json"}};
		private readonly string m_Metric;
		private readonly Dictionary<string, object> m_MetricParameters;
        
        private WWW m_Request;

        public MetricPost(string metric, Dictionary<string, object> metric_parameters)
        {
            m_Metric = metric;
            m_MetricParameters = metric_parameters;

            // Add a platform to the metrics
            if(!m_MetricParameters.ContainsKey("platform"))
            {
                m_MetricParameters["platform"] = PelvivioPlatform.GetPlatform();
            }

            if(!m_MetricParameters.ContainsKey("time"))
            {
                m_MetricParameters["time"] = GetUtcTimeTruncatedString();
            }
            else
            {
                // The backend needs the time string ISO 8601 formatted - need to change the string given to us
				string datetime = (string)m_MetricParameters["time"];
				// A stored time may hold a space between date and time; swapping it for 'T' gives
				// e.g. "2000-01-02T03:04:05". Throws if "time" is not a string.
				string true_time = datetime.Replace(' ', 'T');
                m_MetricParameters["time"] = true_time;
            }

            if(!m_MetricParameters.ContainsKey("unity_id"))
            {
                m_MetricParameters["unity_id"] = PelvivioBackend.GetUnityUserId();
            }

            if(!m_MetricParameters.ContainsKey("build_date"))
            {
                m_MetricParameters["build_date"] = BuildNumber.GetScriptBuildDateTime();
            }

            if(!m_MetricParameters.ContainsKey("build_version"))
            {
                m_MetricParameters["build_version"] = BuildNumber.GetBuildVersion();
            }
        }

        public Dictionary<string, object> Serialise()
        {
            Dictionary<string, object> json = new Dictionary<string, object>
            {
                {"metric", m_Metric},
                {"params", m_MetricParameters}
            };
            return json;
        }
        
        public enum ProcessResult
        {
            Busy,
            Done,
            Error,
        }
        
        public ProcessResult Process()
        {
            var result = ProcessResult.Busy;

            // The request is created lazily and recreated after an error, which is how a failed
            // post is resent.
            if (m_Request == null)
            {
                // Only the parameters go in the body; the metric name travels in the URL.
                string json = Pelvivio.JSON.Json.Serialize(m_MetricParameters);
                m_Request = new WWW(BaseUrl + m_Metric, Encoding.UTF8.GetBytes(json), Header); 
            }

            if (m_Request.isDone)
            {
                // A post stays Busy until the request finishes; an empty error string counts as
                // success.
                result = string.IsNullOrEmpty(m_Request.error) ? ProcessResult.Done : ProcessResult.Error;
                
				if(result == ProcessResult.Error)
				{
					Debug.LogWarning("Metrics Error: " + m_Request.error);
					m_Request = null;
				}
            }

            return result;
        }
    }


    /// <summary>
    /// Reply to the server that the user has tried to connect to Facebook.
    /// </summary>
    /// <param name="max_level_completed"> The level number the user has completed
    /// to the greatest extent.</param>
    /// <param name="number_of_friends"> How many friends does the user have?</param>
    /// <param name="number_of_friends_with_installs"> How many of those friends
    /// have the game?</param>
    public static void TrackFacebookConnect(int max_level_completed, int number_of_friends, int number_of_friends_with_installs)
	{
		string metric = "trackFacebookConnect";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("max_level_completed", max_level_completed);
		dict.Add("nb_friends", number_of_friends);
		dict.Add("nb_friends_installed", number_of_friends_with_installs);

		Post(metric, dict);
	}

    public static void TrackFacebookRequest(string request, int recipient_count, int data = 0)
	{
		string metric = "trackFacebookRequest";

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("request", request);
		dict.Add("recipient_count", recipient_count);
		dict.Add("data", data);

		Post(metric, dict);
	}

    public static void TrackPremiumPurchase(string premium_id, string currency, float amount, int max_level_completed, string billing_platform, bool first_purchase)
	{
		string metric = "trackPremiumPurchase";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("premium_id", premium_id);
		dict.Add("max_level_completed", max_level_completed);
		dict.Add("first_purchase", first_purchase);
		dict.Add("currency", currency);
		dict.Add("amount", amount);
		dict.Add("billing_platform", billing_platform);
		
		Post(metric, dict);
	}

    /// <summary>
    /// Registers the purchase of a product.
    /// </summary>
    /// <param name="product"> The product that was purchased.</param>
    public static void TrackProductPurchase(ProductSpecification product)
	{
		string metric = "trackProductPurchase";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("product_id", product.Id);
        dict.Add("amount", product.Price.ToString());
		dict.Add("currency", product.Currency.ToString());

		Post(metric, dict);
	}

    public static void TrackItemUsed(string item_id)
	{
		string metric = "trackItemUsed";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("item_used", item_id);
		
		Post(metric, dict);
	}

    /// <summary>
    /// Tells the metrics server that the grind has been collected.
    /// </summary>
    /// <param name="grind_generator"> The number of the grind generator collected this time.</param>
    /// <param name="grind_before"> The grind immediately before collection.</param>
    /// <param name="grind_collected"> The number of grind that was gathered at the grinder.</param>
    public static void TrackCollectGrind(int grind_generator, int grind_before, int grind_collected)
	{
		string metric = "trackCollectGrind";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("grind_generator", grind_generator);
		dict.Add("grind_before", grind_before);
		dict.Add("grind_collected", grind_collected);
		
		Post(metric, dict);
	}

	public static void TrackLevelEnd(int level_number, int elapsed_ms, bool player_won)
	{
		string metric = "trackLevelEnd";

        // Tells the metrics that the level has ended.
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("level_index", level_number);
		dict.Add("elapsed_ms", elapsed_ms);
		dict.Add("win", player_won);

		Post(metric, dict);
	}

	public static void TrackLevelStart(int level_number, string level_name)
	{
		string metric = "trackLevelStart";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("level_index", level_number);
		dict.Add("name", level_name);
		
		Post(metric, dict);
	}

	public static void TrackLoadingStep(string step_name, int elapsed_ms)
	{
		// Truncate, lower case and replace spaces for the metric string
		step_name = step_name.Substring(0, Mathf.Min(step_name.Length, 20)).ToLower().Replace(' ', '_');

		string metric = "trackLoadingStep";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("step_name", step_name);
		dict.Add("elapsed_ms", elapsed_ms);
		
		Post(metric, dict);
	}

    public static void TrackStartGame(bool fresh_install)
	{
		string metric = "trackStartGame";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("install", fresh_install);
		
		Post(metric, dict);
	}

	public static void TrackLanguage(string system_language, string locale_used)
	{
		string metric = "trackLanguage";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("system_language", system_language);
		dict.Add("locale_used", locale_used);

		Post(metric, dict);
	}

    public static void TrackStateStart(string state_name)
	{
		string metric = "trackStateStart";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("state_name", state_name);
		
		Post(metric, dict);		
	}

	public static void TrackStateEnd(string state_name, int elapsed_ms)
	{
		string metric = "trackStateEnd";
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("state_name", state_name);		
		dict.Add("elapsed_ms", elapsed_ms);
		
		Post(metric, dict);			
	}

    /// <summary>
    /// Track a step of the tutorial.
    /// </summary>
	public static void TrackTutorialStep(string step_name, int elapsed_ms)
	{
		// Truncate, lower case and replace spaces for the metric string
		step_name = step_name.Substring(0, Mathf.Min(step_name.Length, 20)).ToLower().Replace(' ', '_');

		string metric = "trackTutorialStep";
        
        Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("step_name", step_name);		
		dict.Add("elapsed_ms", elapsed_ms);

		Post(metric, dict);		
	}

    /// <summary>
    /// Gets the time when this function is called in UTC, and
    /// truncates it to one second to match the database.
    /// 
    /// Default string DateTime.Now.ToString() format is culture dependent,
    /// which is not what we want here. So we force the custom format.
    /// </summary>
    /// <returns>DateTime instance with UTC time of when function was called, truncated to one second.</returns>
    public static DateTime GetUtcTimeTruncated()
    {
        DateTime now = DateTime.UtcNow;
        // Subtracts the sub-second ticks, e.g. 12:00:05.7 becomes 12:00:05.
        return now.AddTicks(-(now.Ticks%TimeSpan.FromSeconds(1).Ticks));
    }

    /// <summary>
    /// Gets the UTC time, truncated, but formatted to a string
    /// that the Metrics server will understand.
    /// </summary>
    /// <returns>DateTime of now as formatted string.</returns>
    public static String GetUtcTimeTruncatedString()
    {
        return DateTimeToServerString(GetUtcTimeTruncated());
    }

    /// <summary>
    /// Converts using this format: "yyyy'-'MM'-'dd'T'HH':'mm':'ss".
    /// 
    /// Example: DateTimeToServerString(DateTime.Now);
    /// </summary>
    /// <param name="time">DateTime instance.</param>
    /// <returns>The given time as a string that the JSON deserializer on the metrics servers will accept.</returns>
    public static String DateTimeToServerString(DateTime time)
    {
        // The quoted literals keep the separators, and the invariant culture the calendar, fixed whatever the current culture.
        return time.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
    }

    void Update()
    {
        // While backing off, no post is processed at all, including ones that had not failed.
        if (m_Retry != null)
        {
            m_Retry.Update(Time.deltaTime);
            if (!m_Retry.ReadyToRetry)
            {
                return;
            }
        }

        // Finished posts are dropped by rebuilding the queue; Busy and Error posts are kept in
        // their order.
        var queue = new List<MetricPost>();
        foreach (var post in m_MetricPostQueue)
        {
            var result = post.Process();
            if (result == MetricPost.ProcessResult.Busy || result == MetricPost.ProcessResult.Error)
            {
                queue.Add(post);
            }

            if (result == MetricPost.ProcessResult.Error)
            {
                if (m_Retry == null)
                {
                    m_Retry = new PelvivioBackend.RetryWithExponentialBackoff();
                }
                else
                {
                    m_Retry.OnRetryFailed();
                }
            }
            else if (result == MetricPost.ProcessResult.Done)
            {
                // Any success in the pass clears the backoff, even if an earlier post in the same
                // pass failed.
                m_Retry = null;
            }
        }
        // Posts added during Process would be lost by this swap, but Process never adds any.
        m_MetricPostQueue = queue;
    }

    void Awake()
    {
        if (PelvivioFileHelpers.IsExisting("metrics.dat", false))
        {
			List<object> list = PelvivioFileHelpers.LoadListFromDisk("metrics.dat", true, false);

			// Restored posts go through Post again, so missing defaults are filled but existing
			// fields are left as saved.
			foreach(Dictionary<string, object> post in list)
            {
				string metric = (string)post["metric"];
                var param = (Dictionary<string, object>)post["params"];
                Post(metric, param);
            }
            // The file is deleted once read so the same posts are not queued twice on a later
            // start.
            PelvivioFileHelpers.Kill("metrics.dat", false);
        }
    }

    void OnDestroy()
    {
        // The queue is static and shared, so every pending post is saved, including those still in
        // flight, and leaves the queue: the next Awake queues the saved posts again.
        List<object> serialised_posts = new List<object>(m_MetricPostQueue.Count);
        foreach (var post in m_MetricPostQueue)
        {
            serialised_posts.Add (post.Serialise());
        }
        PelvivioFileHelpers.SaveListToDisk("metrics.dat", serialised_posts, true);
        m_MetricPostQueue.Clear();
    }

    static void Post(string metric, Dictionary<string, object> parameters)
    {
        m_MetricPostQueue.Add(new MetricPost(metric, parameters));
    }

    private static List<MetricPost> m_MetricPostQueue = new List<MetricPost>();
    private static PelvivioBackend.RetryWithExponentialBackoff m_Retry = null;
}
