/*
 * Maintains one process-wide WebSocket connection to the PubSub server and turns its JSON traffic
 * into static C# events. initSocket builds a fresh socket, stores the token and connects. On open,
 * OnSocketOpen subscribes with that token, and OnSubscriptionResult starts the heartbeat and
 * raises PubSubReady once the server confirms. Incoming text is parsed on the thread pool and
 * routed first by its domain and then by its type to a typed message class and a matching event.
 * Three timers keep the link up: a ping heartbeat, a liveness check that closes a dead socket, and
 * a periodic cycle that reconnects while tryReconnect is set.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Timers;
using CrowdControl.PubSub.Messages;
using CrowdControl.PubSub.Messages.Payloads;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace CrowdControl.PubSub
{
    public class PubSubClient
    {
        /// <summary>
        /// Replaced on every initSocket and set to null by deInitSocket; the send and close calls
        /// elsewhere use it directly, so initSocket must have run first.
        /// </summary>
        private static WebSocket socket;
        private static readonly string socketAddress;
        private static readonly string userAgent;

        private static readonly Timer heartbeat;
        private static readonly Timer keepalive;
        private static readonly Timer connectCycle;

        /// <summary>
        /// Read by OnSocketOpen to decide whether to subscribe, and by the send methods for their
        /// token field. It may be null before the auth flow, in which case the socket connects
        /// without subscribing.
        /// </summary>
        private static CrowdControlToken token;

        /// <summary>
        /// Set by initSocket and cleared by deInitSocket; reconnectSocket, and with it the connect
        /// cycle, does nothing while it is false.
        /// </summary>
        private static bool tryReconnect;
        public static event Action PubSubStart;
        public static event Action PubSubFailure;
        public static event Action<string> PubSubClose;
        public static event Action PubSubReady;
        public static event Action<AuthCodePayload> AuthCodeReceived;
        public static event Action<string> AuthCodeSucceeded;
        public static event Action<string> AuthCodeFailed;
        public static event Action<object> LogMessage;

        public static event Action<GameSessionStartMessage> GameSessionStart;
        public static event Action<GameSessionStopMessage> GameSessionStop;

        public static event Action GameSessionMenuForceReload;

        /// <summary>
        /// These events, together with the auth, session and PubSubReady events, are raised from
        /// the thread-pool task started in OnSocketMessage.
        /// </summary>
        public static event Action<EffectRequestMessage> EffectRequest;
        public static event Action<EffectRetryMessage> EffectRetry;
        public static event Action<EffectRefundMessage> EffectRefund;
        public static event Action<EffectSuccessMessage> EffectSuccess;
        public static event Action<EffectFailureMessage> EffectFailure;
        public static event Action<TimedEffectUpdateMessage> TimedEffectUpdate;

        /// <summary>
        /// Holds no state; every member is static, so all callers share one socket, token and set
        /// of timers.
        /// </summary>
        public PubSubClient()
        {
        }

        /// <summary>
        /// Raises LogMessage; with no subscriber the text is dropped.
        /// </summary>
        public static void Log(object message)
        {
            LogMessage?.Invoke(message); 
        }
        
        static PubSubClient()
        {
            // The environment variable overrides the default endpoint and is read once, when the
            // class is first used.
            socketAddress = Environment.GetEnvironmentVariable("CROWDCONTROL_PUBSUB_URL") ?? "wss://pubsub.crowdcontrol.live";
            userAgent = "Obsanix/VNyanPubSubConnector";

            tryReconnect = false;
            
            // 540000 ms is 9 minutes. The timer starts disabled, is enabled only after a
            // successful subscription, and is disabled again on close.
            heartbeat = new Timer(540000);
            heartbeat.Elapsed += OnHeartbeat;

            // 60000 ms is one minute; enabled on open and disabled on close.
            keepalive = new Timer(60000);
            keepalive.Elapsed += OnKeepalive;

            // 6600000 ms is 110 minutes. It is enabled on open and never disabled in this class,
            // so after a drop it keeps firing reconnectSocket for as long as tryReconnect is set.
            connectCycle = new Timer(6600000);
            connectCycle.Elapsed += OnConnectCycle;
        }

        /// <summary>
        /// Creates a new WebSocket on each call and wires all four handlers, replacing the earlier
        /// instance. TLS is limited to 1.2, and NoDelay turns off Nagle batching so small frames go
        /// out at once.
        /// </summary>
        private static void rebuildSocket()
        {
            socket = new WebSocket(socketAddress);
            socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            socket.CustomHeaders = new Dictionary<string, string> { { "User-Agent", userAgent } };
            socket.OnOpen += OnSocketOpen;
            socket.OnMessage += OnSocketMessage;
            socket.OnError += OnSocketError;
            socket.OnClose += OnSocketClose;
            socket.NoDelay = true;
        }

        /// <summary>
        /// The token is stored before Connect because OnSocketOpen reads it to decide whether to
        /// subscribe. Passing null connects without subscribing, which is enough for
        /// RequestAuthCode.
        /// </summary>
        public static void initSocket(CrowdControlToken ccToken)
        {
            rebuildSocket();

            tryReconnect = true;
            token = ccToken;
            Log("Connecting PubSub Socket...");
            try
            {
                socket.Connect();
                
            }
            catch (Exception error)
            {
                Log($"Couldn't initialize PubSub Socket: {error.Message}");
                // A thrown connect error is reported through PubSubFailure, and tryReconnect stays
                // true, so the connect cycle can retry if its timer is already running.
                PubSubFailure?.Invoke();
            }
        }

        public static void deInitSocket()
        {
            // Cleared before closing so the connect cycle cannot reopen the socket afterwards; the
            // heartbeat and keepalive timers are stopped by OnSocketClose, not here.
            tryReconnect = false;
            try
            {
                if (socket == null)
                    return;

                Log("Disconnecting PubSub Socket...");
                socket.Close();
                // Nulling the field marks the client as torn down, and a later deInitSocket
                // returns early on it.
                socket = null;

            }
            catch (Exception e)
            {
                Log($"Couldn't close Pubsub socket: {e.Message}");
            }
        }

        /// <summary>
        /// Request a disconnect for testing the reconnect handler
        /// </summary>
        public static void testDisconnect()
        {
            // Closes without clearing tryReconnect, so reconnecting is left to PubSubClose
            // handlers or the next connect cycle.
            try
            {
                socket.Close();
                Log($"Socket disconnected for testing reconnect logic");

            }
            catch (Exception e)
            {
                Log($"Couldn't close Pubsub socket: {e.Message}");
            }
        }
        
        public static void reconnectSocket()
        {
            // Unlike resetSocket, this keeps tryReconnect set and reuses the stored token; a
            // failed close is only logged, and the open-state check below still runs.
            if (!tryReconnect)
                return;
            
            Log("Reconencting to PubSub...");
            try
            {
                socket.Close();
                
            }
            catch (Exception e)
            {
                Log($"Couldn't close Pubsub socket: {e.Message}");
            }
            // A PubSubClose handler may have reconnected already while the socket closed.
            if (socket.ReadyState != WebSocketState.Open)
                initSocket(token);
        }

        public static void resetSocket()
        {
            // deInitSocket clears tryReconnect and initSocket sets it again, so this works whether
            // or not a socket exists.
            deInitSocket();
            initSocket(token);
        }
        
        /// <summary>
        /// Sets a new CrowdControl access token, usually done after the auth flow is complete
        /// </summary>
        /// <param name="newToken">the new access token</param>
        public static void SetToken(CrowdControlToken newToken)
        {
            // Assigned first so the initSocket call inside resetSocket connects and subscribes
            // with the new token.
            token = newToken;
            resetSocket();
        }

        /// <summary>
        /// The heartbeat is not started here; it waits for OnSubscriptionResult, while keepalive
        /// and the connect cycle run from open. PubSubStart is raised after the subscribe request
        /// is sent and before its result arrives.
        /// </summary>
        private static void OnSocketOpen(object sender, EventArgs e)
        {
            Log("Connected to Crowd Control PubSub");
            if (token != null)
                BeginSubscribe();

            keepalive.Enabled = true;
            connectCycle.Enabled = true;

            PubSubStart?.Invoke();
        }

        /// <summary>
        /// Only logs; it changes no state and raises no event.
        /// </summary>
        private static void OnSocketError(object sender, ErrorEventArgs e)
        {
            Log($"Socket Error: {e.Exception.Message} | {e.Exception.StackTrace} |");
        }

        /// <summary>
        /// Stops the heartbeat and keepalive but leaves connectCycle running. PubSubClose receives
        /// the close reason, and a handler may reconnect, which reconnectSocket checks for.
        /// </summary>
        private static void OnSocketClose(object sender, CloseEventArgs e)
        {
            Log($"Disconnected from Crowd Control PubSub: {e.Reason}");
            heartbeat.Enabled = false;
            keepalive.Enabled = false;

            PubSubClose?.Invoke(e.Reason);
        }

        private static void OnHeartbeat(object sender, EventArgs e)
        {
            // Send a ping to the pubsub server, it will respond with a pong.  This is to keep the connection alive longer than 10 minutes.
            SendPing();
        }

        private static void OnKeepalive(object sender, EventArgs e)
        {
            // Periodically we need to see if our socket has actually died, in which case try to close it.
            if (!socket.IsAlive)
            {
                try
                {
                    socket.Close();
                }
                catch (Exception ex)
                {
                    Log($"Couldn't close Pubsub socket: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Fires every 110 minutes from the first open, on a timer thread; reconnectSocket ignores
        /// it once deInitSocket has cleared tryReconnect.
        /// </summary>
        private static void OnConnectCycle(object sender, EventArgs e)
        {
            Log("Cycling Pubsub Socket");
            reconnectSocket();
        }

        private static void OnSocketMessage(object sender, MessageEventArgs e)
        {
            // The ping reply is plain text rather than JSON, so it is matched before parsing,
            // which would throw on it.
            if (e.Data == "pong")
            {
                Log($"Got ping response: {DateTime.Now.ToString("MM/dd/yyyy h:mm:ss tt")}");
                return;
            }
            // Each message is parsed on the thread pool, so events can be raised concurrently and
            // not in arrival order. Handlers must tolerate that; what fails is logged.
            Task.Run(() =>
            {
                try
                {
                    JObject message = JsonConvert.DeserializeObject<JObject>(e.Data);
                    // A missing domain throws and is logged below; a domain other than the three
                    // handled is ignored.
                    var domain = message["domain"].ToString();

                    if (domain == "direct")
                        OnDirectMessage(message);
                    else if (domain == "prv")
                        OnPrivateMessage(message);
                    else if (domain == "pub")
                        OnPublicMessage(message);
                }
                catch (Exception ex)
                {
                    Log($"Couldn't handle PubSub message: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Maps each type string to its message class, and ToObject fills that class from the JSON;
        /// unknown types are dropped silently, as in the public and private routers.
        /// </summary>
        private static void OnDirectMessage(JObject message)
        {
            var type = message["type"].ToString();

            if (type == "application-auth-code")
                OnAuthCodeResult(message.ToObject<AuthCodeMessage>());
            else if (type == "application-auth-code-redeemed")
                OnAuthCodeRedeemed(message.ToObject<AuthCodeRedeemedMessage>());
            else if (type == "application-auth-code-error")
                OnAuthCodeError(message.ToObject<AuthCodeErrorMessage>());
            else if (type == "subscription-result")
                OnSubscriptionResult(message.ToObject<SubscriptionResultMessage>());
        }

        private static void OnPublicMessage(JObject message)
        {
            var type = message["type"].ToString();

            if (type == "game-session-start")
                OnGameSessionStart(message.ToObject<GameSessionStartMessage>());
            else if (type == "game-session-stop")
                OnGameSessionStop(message.ToObject<GameSessionStopMessage>());
            else if (type == "game-session-menu-force-reload")
                OnGameSessionMenuForceReload();
        }

        private static void OnPrivateMessage(JObject message)
        {
            var type = message["type"].ToString();

            if (type == "effect-request")
                OnEffectRequest(message.ToObject<EffectRequestMessage>());
            else if (type == "effect-retry")
                OnEffectRetry(message.ToObject<EffectRetryMessage>());
            else if (type == "effect-refund")
                OnEffectRefund(message.ToObject<EffectRefundMessage>());
            else if (type == "effect-success")
                OnEffectSuccess(message.ToObject<EffectSuccessMessage>());
            else if (type == "effect-failure")
                OnEffectFailure(message.ToObject<EffectFailureMessage>());
            else if (type == "timed-effect-update")
                OnTimedEffectUpdate(message.ToObject<TimedEffectUpdateMessage>());
        }

        /// <summary>
        /// An empty url is treated as a failed generation and raises no event. A missing payload or
        /// url throws, and OnSocketMessage logs the error.
        /// </summary>
        private static void OnAuthCodeResult(AuthCodeMessage message)
        {
            if (message.payload.url.Length > 0)
                AuthCodeReceived?.Invoke(message.payload);
            else
                Log("Auth Code generation failure!  Please confirm your Crowd Control App ID and scopes are correct!");
        }

        private static void OnAuthCodeRedeemed(AuthCodeRedeemedMessage message)
        {
            Log("Auth code redeemed!");
            AuthCodeSucceeded?.Invoke(message.payload.code);
        }

        private static void OnAuthCodeError(AuthCodeErrorMessage message)
        {
            Log($"Auth Code failure: {message.payload.message}");
            AuthCodeFailed?.Invoke(message.payload.message);
        }

        /// <summary>
        /// Any non-empty success list counts as ready even if some topics failed: one topic in
        /// success and three in failure still starts the heartbeat and raises PubSubReady. An empty
        /// list closes the socket while tryReconnect stays set.
        /// </summary>
        private static void OnSubscriptionResult(SubscriptionResultMessage message)
        {
            if (message.payload.success.Length > 0)
            {
                Log("Subscription succeeded!");
                heartbeat.Enabled = true;

                PubSubReady?.Invoke();
            }
            else
            {
                Log("Subscription failure!  Please confirm your Crowd Control Authorization is correct!");
                socket.Close();
            }
        }

        private static void OnGameSessionStart(GameSessionStartMessage message)
        {
            Log($"Game Session {message.payload.gameSessionID} Started!");
            GameSessionStart?.Invoke(message);
        }

        private static void OnGameSessionStop(GameSessionStopMessage message)
        {
            Log($"Game Session {message.payload.gameSessionID} Stopped!");
            GameSessionStop?.Invoke(message);
        }

        private static void OnGameSessionMenuForceReload()
        {
            Log("Game Session Forced to Reload!");
            GameSessionMenuForceReload?.Invoke();
        }

        /// <summary>
        /// Each effect handler logs the effect ID and forwards the whole typed message. A payload
        /// without an effect throws, and OnSocketMessage logs the error.
        /// </summary>
        private static void OnEffectRequest(EffectRequestMessage message)
        {
            Log($"Effect {message.payload.effect.effectID} Requested!");
            EffectRequest?.Invoke(message);
        }

        private static void OnEffectRetry(EffectRetryMessage message)
        {
            Log($"Effect {message.payload.effect.effectID} Retried!");
            EffectRetry?.Invoke(message);
        }

        private static void OnEffectRefund(EffectRefundMessage message)
        {
            Log($"Effect {message.payload.effect.effectID} Refunded!");
            EffectRefund?.Invoke(message);
        }

        private static void OnEffectSuccess(EffectSuccessMessage message)
        {
            Log($"Effect {message.payload.effect.effectID} Succeeded!");
            EffectSuccess?.Invoke(message);
        }
        
        private static void OnEffectFailure(EffectFailureMessage message)
        {
            Log($"Effect {message.payload.effect.effectID} Failed!");
            EffectFailure?.Invoke(message);
        }

        private static void OnTimedEffectUpdate(TimedEffectUpdateMessage message)
        {
            Log($"Timed Effect {message.payload.effect.effectID} Updated!");
            TimedEffectUpdate?.Invoke(message);
        }

        /// <summary>
        /// Sends a JSON object whose only field is type set to ping; the heartbeat timer also calls
        /// this, and it needs an open socket.
        /// </summary>
        public static void SendPing()
        {
            var request = JsonConvert.SerializeObject(new { type = "ping" });
            Log($"Sending ping packet: {DateTime.Now.ToString("MM/dd/yyyy h:mm:ss tt")}");
            socket.Send(request);
        }
        
        /// <summary>
        /// The inner request is serialized to a string first, so data arrives as escaped JSON text,
        /// e.g. {"type":"generate-auth-code","data":"{\"appId\":...,\"qr\":false}"}. No token is
        /// needed, only a connected socket. The reply comes back as a direct application-auth-code
        /// message, which OnAuthCodeResult handles.
        /// </summary>
        public static void RequestAuthCode(string appID, List<string> scopes, List<string> packs, bool qrCode = false)
        {
            Log("Requesting an auth code");
            var innerRequest = JsonConvert.SerializeObject(new { appId = appID, scopes, packs, qr=qrCode });
            var request = JsonConvert.SerializeObject(new { type = "generate-auth-code", data = innerRequest  });
            socket.Send(request);
        }

        private static void BeginSubscribe()
        {
            // Returns without sending unless the socket is open.
            if (socket.ReadyState != WebSocketState.Open)
                return;

            Log($"Subscribing to Events Feed for {token.ccUID}");
            try
            {
                var broadcastID = token.ccUID;
                // For a ccUID of abc, the topics are pub/abc, session/abc, whisper/abc and
                // prv/abc.
                var subscriptions = new List<string> { $"pub/{broadcastID}", $"session/{broadcastID}", $"whisper/{broadcastID}", $"prv/{broadcastID}" };
                var subscribeMessage = JsonConvert.SerializeObject(new { token = token.ToString(), topics = subscriptions });
                // data is serialized to a string, as in RequestAuthCode; the server answers with a
                // subscription-result direct message handled by OnSubscriptionResult.
                var request = JsonConvert.SerializeObject(new { type = "subscribe", data = subscribeMessage });
                socket.Send(request);
            }
            catch (Exception e)
            {
                Log($"Error Subscribing to events feed: {e.Message}");
            }
        }

        /// <summary>
        /// Unlike the subscribe and auth requests, data here is a nested object rather than a JSON
        /// string, so the rpc body is serialized only once. token.ToString() needs a stored token.
        /// </summary>
        public static void SendEffectResponse(string requestID, string status, long? timeRemaining = null)
        {
            Log($"Sending Effect Response");
            socket.Send(
                JsonConvert.SerializeObject(new
                    { type = "rpc" , data = new EffectResponseMessage(token.ToString(), requestID, status, timeRemaining )}
                )
            );
        }
        
        /// <summary>
        /// Builds a report with a fresh call id, whereas SendEffectResponse reuses the request ID;
        /// status and ids are sent as given.
        /// </summary>
        public static void SendEffectReport(string status, List<string> ids)
        {
            Log($"Sending Effect Response");
            socket.Send(
                JsonConvert.SerializeObject(new
                    { type = "rpc" , data = new EffectReportMessage(token.ToString(), status, ids )}
                )
            );
        }
    }
}
