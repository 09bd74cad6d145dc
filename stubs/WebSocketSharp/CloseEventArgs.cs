// Replacement for websocket-sharp's CloseEventArgs: what WebSocket hands to its OnClose handlers.
using System;

namespace WebSocketSharp
{
    public class CloseEventArgs : EventArgs
    {
        public CloseEventArgs(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
    }
}
