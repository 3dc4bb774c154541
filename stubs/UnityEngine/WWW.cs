// Stand-in for the Unity engine (UnityEngine.WWW, WWWForm): real HTTP with HttpClient on a background task; GET,
// or POST when a body is given. A URL whose host is named in UNITY_HOST_MAP ("host=127.0.0.1:5123;...") is sent
// to http://<mapped address> with the same path and query; no other URL is rewritten.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient ms_Client = new HttpClient();

        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();

        volatile bool m_IsDone;
        string m_Error;
        byte[] m_Bytes = new byte[0];

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request;
            try
            {
                request = BuildRequest(RewriteUrl(url), postData, headers);
            }
            catch (Exception e)
            {
                Finish(null, e.Message);
                return;
            }
            Task.Run(() => Send(request));
        }

        public bool isDone { get { return m_IsDone; } }

        // Null on success; "<code> <reason>" for an HTTP error status, else the failure's message.
        public string error { get { return m_IsDone ? m_Error : null; } }

        public string text { get { return m_IsDone ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

        public override bool keepWaiting { get { return !m_IsDone; } }

        // Ends a send still under way and lets go of the body.
        public void Dispose()
        {
            m_Cancel.Cancel();
            m_Bytes = new byte[0];
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await ms_Client.SendAsync(request, m_Cancel.Token).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    int code = (int)response.StatusCode;
                    string error = null;
                    if (code >= 400)
                    {
                        string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
                        error = code + " " + reason;
                    }
                    Finish(body, error);
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null && inner is HttpRequestException == false)
                {
                    inner = inner.InnerException;
                }
                Finish(null, inner.Message);
            }
            finally
            {
                request.Dispose();
            }
        }

        void Finish(byte[] body, string error)
        {
            m_Bytes = body ?? new byte[0];
            m_Error = error;
            m_IsDone = true;
        }

        static HttpRequestMessage BuildRequest(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (request.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            return request;
        }

        // Host map from UNITY_HOST_MAP, read on every request.
        static string RewriteUrl(string url)
        {
            string map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            Uri uri;
            if (string.IsNullOrEmpty(map) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return url;
            }
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                // An entry with no '=' or nothing before it is skipped, and the first entry whose
                // host matches wins.
                if (eq <= 0)
                {
                    continue;
                }
                string host = entry.Substring(0, eq).Trim();
                string address = entry.Substring(eq + 1).Trim();
                if (string.Equals(host, uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    // The mapped address replaces the scheme, host and port, so an https URL goes
                    // out as plain http; Unity itself never rewrites a URL.
                    return "http://" + address + uri.PathAndQuery;
                }
            }
            return url;
        }
    }

    // Fields are sent as application/x-www-form-urlencoded.
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public byte[] data
        {
            get
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in m_Fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
