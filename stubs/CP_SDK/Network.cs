// Stand-in for the maker's SDK web client (CP_SDK.Network): a GET with HttpClient, its answer read as JSON.
using System;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;

namespace CP_SDK.Network
{
    public class WebResponse
    {
        internal WebResponse(bool p_IsSuccessStatusCode, string p_Body)
        {
            IsSuccessStatusCode = p_IsSuccessStatusCode;
            BodyString = p_Body;
        }

        public bool IsSuccessStatusCode { get; }
        public string BodyString { get; }

        public bool TryGetObject<T>(out T p_Object)
        {
            try
            {
                p_Object = JsonConvert.DeserializeObject<T>(BodyString);
                return p_Object != null;
            }
            catch (JsonException)
            {
                p_Object = default;
                return false;
            }
        }
    }
}

namespace CP_SDK.Network.WebClientUnity
{
    public static class GlobalClient
    {
        private static readonly HttpClient s_Client = new HttpClient();

        /// <summary>Calls back on a worker thread; a failed request gives an unsuccessful response.</summary>
        public static async void GetAsync(string p_URL, CancellationToken p_Token, Action<WebResponse> p_Callback)
        {
            WebResponse l_Response;
            try
            {
                using HttpResponseMessage l_Message = await s_Client.GetAsync(p_URL, p_Token).ConfigureAwait(false);
                l_Response = new WebResponse(l_Message.IsSuccessStatusCode, await l_Message.Content.ReadAsStringAsync(p_Token).ConfigureAwait(false));
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (HttpRequestException l_Exception)
            {
                l_Response = new WebResponse(false, l_Exception.Message);
            }
            p_Callback(l_Response);
        }
    }
}
