// Replacement for websocket-sharp's ErrorEventArgs: what WebSocket hands to its OnError handlers.
using System;

namespace WebSocketSharp
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
