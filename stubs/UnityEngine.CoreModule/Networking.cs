// Stand-in for Unity's web requests (UnityEngine.Networking), plain: a GET sent with .NET's HttpClient; the
// request is yielded on in a coroutine until it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly string _url;
        private Task _request;

        private UnityWebRequest(string url)
        {
            _url = url;
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _request = Send();
            return new UnityWebRequestAsyncOperation(_request);
        }

        private async Task Send()
        {
            try
            {
                downloadHandler.text = await _client.GetStringAsync(_url);
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        private readonly Task _request;

        internal UnityWebRequestAsyncOperation(Task request)
        {
            _request = request;
        }

        public override bool keepWaiting => !_request.IsCompleted;
    }
}
