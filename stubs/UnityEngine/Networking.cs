// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): real HTTP requests through System.Net.Http.
// When the environment variable WEB_REQUEST_HOST is set (e.g. http://127.0.0.1:8080), it replaces the scheme,
// host and port of every request, so runs and tests talk to a server on this machine.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        /// <summary>
        /// Each call sends the request again; Unity throws InvalidOperationException when a request
        /// is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var task = Send();
            UnityHost.Poll(() => task.IsCompleted && (isDone = op.isDone = true));
            return op;
        }

        async Task Send()
        {
            try
            {
                var address = url;
                var host = Environment.GetEnvironmentVariable("WEB_REQUEST_HOST");
                if (!string.IsNullOrEmpty(host)) address = host.TrimEnd('/') + new Uri(url).PathAndQuery;
                using var response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), address));
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
        }

        /// <summary>
        /// Empty in this stub; Unity's Dispose frees the request's native resources and its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }
}
