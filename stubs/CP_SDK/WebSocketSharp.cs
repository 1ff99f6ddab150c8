// Stand-in for the websocket-sharp copy that the maker's SDK bundles (CP_SDK_WebSocketSharp): the server calls
// the mod makes, handed on to the WebSocketSharp-netstandard package.
namespace CP_SDK_WebSocketSharp
{
    public class CloseEventArgs
    {
        public ushort Code { get; internal set; }
        public string Reason { get; internal set; }
    }
}

namespace CP_SDK_WebSocketSharp.Server
{
    public class HttpServer
    {
        private readonly WebSocketSharp.Server.HttpServer m_Server;

        public HttpServer(int p_Port) { m_Server = new WebSocketSharp.Server.HttpServer(p_Port); }

        public void AddWebSocketService<T>(string p_Path) where T : WebSocketBehavior, new() => m_Server.AddWebSocketService<T>(p_Path);

        public void Start() => m_Server.Start();

        public void Stop() => m_Server.Stop();
    }

    public abstract class WebSocketBehavior : WebSocketSharp.Server.WebSocketBehavior
    {
        protected override void OnClose(WebSocketSharp.CloseEventArgs p_Event) => OnClose(new CloseEventArgs { Code = p_Event.Code, Reason = p_Event.Reason });

        protected virtual void OnClose(CloseEventArgs p_Event) { }

        /// <summary>A session that closed while the feed's thread was sending to it drops the message: that thread sends unguarded.</summary>
        protected new void Send(string p_Data)
        {
            try
            {
                base.Send(p_Data);
            }
            catch (System.InvalidOperationException)
            {
            }
        }
    }
}
