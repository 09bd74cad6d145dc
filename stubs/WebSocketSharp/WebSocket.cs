// Replacement for the websocket-sharp client: only the members that PubSubClient calls, handing on to
// .NET's ClientWebSocket. Connect blocks until the handshake ends and throws when it fails; Close blocks
// until the socket is closed; OnClose is raised once per socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public class WebSocket
    {
        private readonly Uri url;
        private readonly ClientWebSocket client = new ClientWebSocket();
        private readonly object sendLock = new object();
        private readonly ManualResetEventSlim loopEnded = new ManualResetEventSlim();
        private int closed;

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        public WebSocket(string url)
        {
            this.url = new Uri(url);
        }

        public SslConfiguration SslConfiguration { get; } = new SslConfiguration();
        public Dictionary<string, string> CustomHeaders { get; set; }
        public bool NoDelay { get; set; }
        public WebSocketState ReadyState { get; private set; } = WebSocketState.Connecting;
        public bool IsAlive => ReadyState == WebSocketState.Open && client.State == System.Net.WebSockets.WebSocketState.Open;

        public void Connect()
        {
            foreach (var header in CustomHeaders ?? new Dictionary<string, string>())
                client.Options.SetRequestHeader(header.Key, header.Value);
            var handler = new SocketsHttpHandler();
            handler.SslOptions.EnabledSslProtocols = SslConfiguration.EnabledSslProtocols;
            handler.ConnectCallback = async (context, cancel) =>
            {
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = NoDelay };
                try
                {
                    await socket.ConnectAsync(context.DnsEndPoint, cancel);
                    return new NetworkStream(socket, true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            };
            client.ConnectAsync(url, new HttpMessageInvoker(handler), CancellationToken.None).GetAwaiter().GetResult();
            ReadyState = WebSocketState.Open;
            OnOpen?.Invoke(this, EventArgs.Empty);
            Task.Run(ReceiveLoop);
        }

        public void Send(string data)
        {
            lock (sendLock)
                client.SendAsync(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Close()
        {
            if (ReadyState != WebSocketState.Open || Interlocked.Exchange(ref closed, 1) == 1)
                return;
            try
            {
                // Only the receive loop reads: it takes the server's answer to this close, then ends.
                lock (sendLock)
                    client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).GetAwaiter().GetResult();
                loopEnded.Wait();
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs(e));
            }
            Closed("Closed by the client");
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            string reason = "";
            try
            {
                while (true)
                {
                    var result = await client.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        reason = result.CloseStatusDescription ?? "";
                        if (client.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                            lock (sendLock)
                                client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).GetAwaiter().GetResult();
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    if (result.MessageType == WebSocketMessageType.Text)
                        OnMessage?.Invoke(this, new MessageEventArgs(Encoding.UTF8.GetString(message.ToArray())));
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                reason = e.Message;
                if (Volatile.Read(ref closed) == 0)
                    OnError?.Invoke(this, new ErrorEventArgs(e));
            }
            loopEnded.Set();
            if (Interlocked.Exchange(ref closed, 1) == 0)
                Closed(reason);
        }

        private void Closed(string reason)
        {
            ReadyState = WebSocketState.Closed;
            client.Dispose();
            OnClose?.Invoke(this, new CloseEventArgs(reason));
        }
    }
}
