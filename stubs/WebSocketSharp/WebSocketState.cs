// Replacement for websocket-sharp's socket states: the ones that WebSocket passes through.
namespace WebSocketSharp
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closed
    }
}
