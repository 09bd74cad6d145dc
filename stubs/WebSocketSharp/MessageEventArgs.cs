// Replacement for websocket-sharp's MessageEventArgs: what WebSocket hands to its OnMessage handlers.
using System;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
