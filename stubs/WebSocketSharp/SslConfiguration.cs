// Replacement for websocket-sharp's TLS settings: the protocols that WebSocket.Connect allows.
using System.Security.Authentication;

namespace WebSocketSharp
{
    public class SslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; } = SslProtocols.None;
    }
}
