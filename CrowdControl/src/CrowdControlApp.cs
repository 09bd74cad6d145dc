/*
 * Wires the PubSub socket client and the OpenAPI client to app-facing static events, and holds the
 * app credentials, current token, connection and auth flags, active game session and a cached
 * game/pack catalog. Initialize stores configuration and may call SetToken, which parses the
 * token, validates or extends it through verifyToken, then hands it to both clients.
 * RequestAuthorization opens the socket and asks for an auth code, and OnAuthCodeSucceeded
 * exchanges that code, extends the result and passes it to SetToken. Socket readiness and session
 * messages all call CheckSession, which raises the session status and resolves the active pack
 * through the catalog cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CrowdControl.OpenAPI;
using CrowdControl.OpenAPI.Entities;
using CrowdControl.PubSub;
using CrowdControl.PubSub.Messages;
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl
{

	public static class CrowdControlApp
	{

		private static List<string> scopes;
		private static List<string> packs;
		private static string appID;
		private static string appSecret;
		private static CrowdControlToken token;
		/// <summary>
		/// Generation counter for watchTokenExpiry: each call increments it, and a sleeping loop
		/// that wakes to a different value exits.
		/// </summary>
		private static int tokenWatch = 0;

		/// <summary>
		/// Game catalog keyed by gameID, filled and merged by loadGameList and never pruned except
		/// by ClearInfoCache.
		/// </summary>
		private static Dictionary<string, GameEntity> gamesList = new Dictionary<string, GameEntity>();
		/// <summary>
		/// Maps each pack ID to the gameID that lists it; if two games list the same pack, the
		/// later one in the server list wins.
		/// </summary>
		private static Dictionary<string, string> gamePackMap = new Dictionary<string, string>();
		/// <summary>
		/// gamesLoading is true only while loadGameList runs; gamesLoaded turns true only after a
		/// load that did not throw.
		/// </summary>
		private static bool gamesLoading = false;
		private static bool gamesLoaded = false;
		/// <summary>
		/// Pack details keyed by gamePackID, filled one game at a time by loadGamePacks.
		/// </summary>
		private static Dictionary<string, GamePackEntity> gamePackList = new Dictionary<string, GamePackEntity>();
		/// <summary>
		/// Game IDs whose packs are being fetched right now, so concurrent GetGamePackInfo callers
		/// for the same game wait instead of fetching again.
		/// </summary>
		private static List<string> loadingPacks = new List<string>();
		private static List<string> loadedPacks = new List<string>();

		public static event Action<object> LogMessage;
		public static event Action<ConnectStatusType> ConnectStatusChanged;

		public enum ConnectStatusType
		{
			Disconnected,
			Connecting,
			Connected
		}

		public static event Action<AuthStatusType> AuthStatusChanged;

		public enum AuthStatusType
		{
			Unauthorized,
			Authorizing,
			Authorized,
		}

		public static event Action<SessionStatusType, string> SessionStatusChanged;

		/// <summary>
		/// CheckSession picks Active when the session's main pack is "VNyanObsanix", Combined when
		/// it is only among the additional packs, External for any other session, and None when
		/// there is none.
		/// </summary>
		public enum SessionStatusType
		{
			None,
			External,
			Active,
			Combined
		}

		public static List<string> Scopes
		{
			get
			{
				return scopes;
			}
		}

		public static List<string> Packs
		{
			get
			{
				return packs;
			}
		}

		public static string AppID
		{
			get
			{
				return appID;
			}
		}

		public static string AppSecret
		{
			get
			{
				return appSecret;
			}
		}

		public static CrowdControlToken Token
		{
			get
			{
				return token;
			}
		}

		public static event Action<string> AuthRequested;
		public static event Action AuthSucceeded;
		public static event Action AuthFailed;

		public static event Action<EffectRequestPayload> EffectRequested;
		public static event Action<EffectRequestPayload> EffectRetried;
		public static event Action<EffectRequestPayload> EffectRefunded;
		public static event Action<EffectRequestPayload> EffectSucceeded;
		public static event Action<EffectFailurePayload> EffectFailed;
		public static event Action<EffectRequestPayload> TimedEffectUpdated;

		private static GameSessionEntity gameSession = null;
		public static GameSessionEntity ActiveGameSession
		{
			get
			{
				return gameSession;
			}
		}

		private static GamePackEntity gamePack = null;
		public static GamePackEntity ActiveGamePack
		{
			get
			{
				return gamePack;
			}
		}

		/// <summary>
		/// Plain delegate fields rather than events, so assigning one replaces every handler;
		/// raised after a game list load, once per loaded pack, and with each fetched custom effect
		/// menu.
		/// </summary>
		public static Action GameListLoadedFromServer;
		public static Action<string> GamePackLoadedFromServer;
		public static Action<Dictionary<string, CustomEffectEntity>> MenuLoadedFromServer;

		private static bool authorized = false;
		public static bool IsAuthorized
		{
			get
			{
				return authorized;
			}
		}

		private static bool connected = false;
		public static bool IsConnected
		{
			get
			{
				return connected;
			}
		}

		/// <summary>
		/// Runs once, on first use of the class, so every PubSub and OpenAPI notification is routed
		/// here before any method runs; effect messages are forwarded with only their payload.
		/// </summary>
		static CrowdControlApp()
		{
			PubSubClient.PubSubStart += OnPubSubStart;
			PubSubClient.PubSubFailure += OnPubSubFailure;
			PubSubClient.PubSubClose += OnPubSubClose;
			PubSubClient.PubSubReady += OnPubSubReady;

			PubSubClient.AuthCodeReceived += OnAuthCodeReceived;
			PubSubClient.AuthCodeSucceeded += OnAuthCodeSucceeded;
			PubSubClient.AuthCodeFailed += OnAuthCodeFailed;

			PubSubClient.GameSessionStart += OnGameSessionStart;
			PubSubClient.GameSessionStop += OnGameSessionStop;
			PubSubClient.GameSessionMenuForceReload += OnGameSessionMenuForceReload;

			PubSubClient.EffectRequest += (m) => EffectRequested?.Invoke(m.payload);
			PubSubClient.EffectRetry += (m) => EffectRetried?.Invoke(m.payload);
			PubSubClient.EffectRefund += (m) => EffectRefunded?.Invoke(m.payload);
			PubSubClient.EffectSuccess += (m) => EffectSucceeded?.Invoke(m.payload);
			PubSubClient.EffectFailure += (m) => EffectFailed?.Invoke(m.payload);

			PubSubClient.TimedEffectUpdate += (m) => TimedEffectUpdated?.Invoke(m.payload);

			PubSubClient.LogMessage += Log;

			CrowdControlOpenAPIClient.LogMessage += Log;
		}

		/// <summary>
		/// async void, so callers cannot await the token check; the three status events are reset
		/// to their idle values first, and an empty token skips SetToken entirely.
		/// </summary>
		public static async void Initialize(string newAppId, string newAppSecret, List<string> newScopes, List<string> newPacks, string newToken = "")
		{

			appID = newAppId;
			appSecret = newAppSecret;
			scopes = newScopes;
			packs = newPacks;

			AuthStatusChanged?.Invoke(AuthStatusType.Unauthorized);
			ConnectStatusChanged?.Invoke(ConnectStatusType.Disconnected);
			SessionStatusChanged?.Invoke(SessionStatusType.None, "");

			if ((!string.IsNullOrEmpty(newToken)) && await SetToken(newToken))
			{
				Log("Initialized with Existing Token");
			}
		}

		/// <summary>
		/// StopSession runs while the OpenAPI client still holds the token, before clearAuthState
		/// nulls it; unlike ClearAuthorization this also closes the socket.
		/// </summary>
		public static void Deinitialize()
		{
			StopSession();
			clearAuthState();
			PubSubClient.deInitSocket();
			SessionStatusChanged?.Invoke(SessionStatusType.None, "");

		}

		private static void Log(object message)
		{
			LogMessage?.Invoke(message);
		}

		/// <summary>
		/// A string that does not parse clears auth and returns false without raising AuthFailed;
		/// one that parses but fails server validation also raises AuthFailed. Only on success is
		/// the token pushed to both clients.
		/// </summary>
		public static async Task<bool> SetToken(string newToken)
		{
			try
			{
				token = new CrowdControlToken(newToken);
			}
			catch (Exception ex)
			{
				Log("Error Creating Token: " + ex.ToString());
				clearAuthState();
				return false;
			}

			if (!await verifyToken())
			{
				clearAuthState();
				AuthFailed?.Invoke();
				return false;
			}

			authorized = true;
			CrowdControlOpenAPIClient.SetToken(token);
			PubSubClient.SetToken(token);
			AuthStatusChanged?.Invoke(AuthStatusType.Authorized);

			AuthSucceeded?.Invoke();
			return true;
		}

		/// <summary>
		/// Resets only auth state; connection flags and the stored game session are left as they
		/// are.
		/// </summary>
		private static void clearAuthState()
		{
			authorized = false;
			token = null;
			CrowdControlOpenAPIClient.SetToken(null);
			PubSubClient.SetToken(null);
			AuthStatusChanged?.Invoke(AuthStatusType.Unauthorized);
		}

		/// <summary>
		/// Requires a current token, since its jti identifies the token to extend; the new string
		/// goes through SetToken again, including validation.
		/// </summary>
		private static async Task<bool> extendToken()
		{
			Log("Extending CC Token");

			var newToken = await CrowdControlOpenAPIClient.ExtendToken(token.jti);
			return await SetToken(newToken);
		}

		/// <summary>
		/// Sleeps until ten minutes before expiry, then extends once. For example, ExpiresIn of
		/// 3600 waits 3000 seconds, rechecks, and the loop exits at about 600. The resulting
		/// SetToken starts a fresh watcher through verifyToken, and a newer watcher ends the
		/// older one.
		/// </summary>
		public static async Task watchTokenExpiry()
		{
			var watch = Interlocked.Increment(ref tokenWatch);

			while (token.ExpiresIn > 600)
			{
				Log($"CC Token expires in {token.ExpiresIn} seconds, waiting");
				await Task.Delay(TimeSpan.FromSeconds(token.ExpiresIn - 600));
				if (watch != tokenWatch)
					return;
			}

			Log("CC Token expires soon, refreshing");
			await extendToken();

		}

		/// <summary>
		/// Server validation comes first; a valid token with under 600 seconds left is extended at
		/// once instead of being watched, e.g. ExpiresIn 300 goes straight to extendToken.
		/// </summary>
		private static async Task<bool> verifyToken()
		{
			if (!await CrowdControlOpenAPIClient.ValidateToken(token))
				return false;


			if (token.ExpiresIn < 600)
				return await extendToken();

			// Fire-and-forget: the task is not awaited, so verification returns immediately. Each
			// successful verification starts a watcher loop that replaces the one before.
			watchTokenExpiry();
			return true;
		}

		public static void TestDisconnectPubsub()
		{
			PubSubClient.testDisconnect();
		}
		/// <summary>
		/// Opens the socket first if it is not connected. A failure to request the auth code is
		/// logged and raises AuthFailed.
		/// </summary>
		public static void RequestAuthorization(bool qrCode = false)
		{
			if (!connected)
			{
				PubSubClient.initSocket(token);
			}
			try
			{
				PubSubClient.RequestAuthCode(appID, scopes, packs, qrCode);
			}
			catch (Exception e)
			{
				Log($"Couldn't request an auth code: {e.Message}");
				AuthFailed?.Invoke();
			}
		}

		/// <summary>
		/// Same teardown as Deinitialize except the socket stays open, so a new
		/// RequestAuthorization can reuse it.
		/// </summary>
		public static void ClearAuthorization()
		{
			StopSession();
			clearAuthState();
			SessionStatusChanged?.Invoke(SessionStatusType.None, "");
		}

		public static void OnAuthCodeReceived(AuthCodePayload payload)
		{
			AuthRequested?.Invoke(payload.url);
		}

		private static void OnPubSubStart()
		{
			connected = true;
			ConnectStatusChanged?.Invoke(ConnectStatusType.Connected);
		}

		/// <summary>
		/// A close marks the socket disconnected, resets the session status and immediately asks
		/// the client to reconnect; OnPubSubFailure below does the same reset but does not
		/// reconnect.
		/// </summary>
		private static void OnPubSubClose(string reason)
		{
			connected = false;
			ConnectStatusChanged?.Invoke(ConnectStatusType.Disconnected);
			SessionStatusChanged?.Invoke(SessionStatusType.None, "");
			PubSubClient.reconnectSocket();
		}
		/// <summary>
		/// CheckSession is started without awaiting, so the ready handler returns before the
		/// session lookup finishes.
		/// </summary>
		private static void OnPubSubReady()
		{
			CheckSession();
		}

		private static void OnPubSubFailure()
		{
			Log("PubSub Failure!");
			connected = false;
			ConnectStatusChanged?.Invoke(ConnectStatusType.Disconnected);
			SessionStatusChanged?.Invoke(SessionStatusType.None, "");
		}

		/// <summary>
		/// async void handler. The raw token is parsed only to obtain its jti, which is extended
		/// right away; only the extended string reaches SetToken. On either failure AuthFailed
		/// fires before clearAuthState, so its handlers still see the previous token.
		/// </summary>
		public static async void OnAuthCodeSucceeded(string code)
		{
			Log("User has completed auth, can retrieve a token now!");
			// Request token
			var newTokenString = await CrowdControlOpenAPIClient.GetTokenForAuthCode(appID, code, appSecret);

			// An unusable string from the code exchange counts as auth failure.
			CrowdControlToken newToken;
			try
			{
				newToken = new CrowdControlToken(newTokenString);
			}
			catch (Exception)
			{
				AuthFailed?.Invoke();
				clearAuthState();
				return;
			}

			Log("Automatically extending the initial token");
			var extendedTokenString = await CrowdControlOpenAPIClient.ExtendToken(newToken.jti);

			if (string.IsNullOrEmpty(extendedTokenString))
			{
				AuthFailed?.Invoke();
				clearAuthState();
				return;
			}

			await SetToken(extendedTokenString);

		}

		public static void OnAuthCodeFailed(string message)
		{
			Log("Crowd Control Auth failed: " + message);
			AuthFailed?.Invoke();
			clearAuthState();
		}

		public static void OnGameSessionStart(GameSessionStartMessage message)
		{
			CheckSession();
		}

		public static void OnGameSessionStop(GameSessionStopMessage message)
		{
			CheckSession();
		}

		public static void OnGameSessionMenuForceReload()
		{
			CheckSession();
		}

		/// <summary>
		/// gamesLoading is reset in finally even when GetGames throws, but gamesLoaded and
		/// GameListLoadedFromServer follow only a successful load. Entries are merged into the
		/// existing maps, not replaced.
		/// </summary>
		public static async Task loadGameList()
		{
			gamesLoading = true;
			try
			{
				var result = await GetGames();
				foreach (var game in result)
				{
					gamesList[game.gameID] = game;
					foreach (var pack in game.packs)
						gamePackMap[pack] = game.gameID;
				}
			}
			finally
			{
				gamesLoading = false;
			}
			gamesLoaded = true;
			GameListLoadedFromServer?.Invoke();
		}

		public static async Task loadGamePacks(string gameID)
		{
			var result = await GetGamePacks(gameID);
			foreach (var pack in result)
			{
				gamePackList[pack.gamePackID] = pack;
				GamePackLoadedFromServer?.Invoke(pack.gamePackID);
			}
		}

		/// <summary>
		/// Loads the list only when the catalog is empty and ignores the loading flags used by
		/// GetGamePackInfo; an unknown gameID yields null.
		/// </summary>
		public static async Task<GameEntity> GetGameInfo(string gameID)
		{
			if (gamesList.Count == 0)
				await loadGameList();

			if (!gamesList.ContainsKey(gameID))
				return null;

			return gamesList[gameID];
		}

		public static async Task<GamePackEntity> GetGamePackInfo(string gamePackID)
		{

			// The first caller loads the list. Callers arriving during that load poll every 100 ms
			// until it ends; if it failed, they find no pack.
			while (!gamesLoaded && !gamesLoading)
			{
				await loadGameList();
			}

			while (gamesLoading)
			{
				await Task.Delay(100);
			}

			if (!gamePackMap.ContainsKey(gamePackID))
				return null;

			// Another caller may be fetching this game's packs; after it finishes the cache is
			// checked again before fetching.
			var gameID = gamePackMap[gamePackID];
			while (loadingPacks.Contains(gameID))
			{
				await Task.Delay(100);
			}

			if (gamePackList.ContainsKey(gamePackID))
				return gamePackList[gamePackID];

			// The game leaves loadingPacks even when loadGamePacks throws.
			loadingPacks.Add(gameID);
			try
			{
				await loadGamePacks(gameID);
			}
			finally
			{
				loadingPacks.Remove(gameID);
			}

			if (gamePackList.ContainsKey(gamePackID))
				return gamePackList[gamePackID];

			// The game's pack list was fetched but did not include this pack ID.
			return null;

		}

		/// <summary>
		/// Only the "game" category of the pack's effects is searched; an unknown pack, a missing
		/// category or a missing effect all yield null.
		/// </summary>
		public static async Task<GamePackEffect> GetGamePackEffectInfo(string gamePackID, string effectID)
		{
			var packInfo = await GetGamePackInfo(gamePackID);

			if (packInfo == null)
				return null;

			if (!packInfo.effects.ContainsKey("game") || !packInfo.effects["game"].ContainsKey(effectID))
				return null;

			return packInfo.effects["game"][effectID];
		}

		/// <summary>
		/// Waits for running pack fetches so they do not refill the maps after clearing, but does
		/// not wait on a running game list load.
		/// </summary>
		public static async Task ClearInfoCache()
		{
			while (loadingPacks.Count > 0)
			{ await Task.Delay(100); }
			loadedPacks.Clear();
			gamePackList.Clear();
			gamesLoaded = false;
			gamePackMap.Clear();
			gamesList.Clear();
		}

		/// <summary>
		/// Session status is raised before the pack lookup, so listeners hear about a new session
		/// before ActiveGamePack changes.
		/// </summary>
		public static async Task CheckSession()
		{
			var session = await CrowdControlOpenAPIClient.GetActiveGameSession();
			gameSession = session;
			if (gameSession != null)
				if (gameSession.gamePackID == "VNyanObsanix")
					SessionStatusChanged?.Invoke(SessionStatusType.Active, gameSession.gameSessionID);
				else if (gameSession.additionalGamePackIDs != null && gameSession.additionalGamePackIDs.Contains("VNyanObsanix"))
					SessionStatusChanged?.Invoke(SessionStatusType.Combined, gameSession.gameSessionID);
				else
					SessionStatusChanged?.Invoke(SessionStatusType.External, gameSession.gameSessionID);
			else
			{
				SessionStatusChanged?.Invoke(SessionStatusType.None, "");
			}
			// A later check may have replaced the session while the catalog was read.
			var pack = session == null ? null : await GetGamePackInfo(session.gamePackID);
			if (session == gameSession)
				gamePack = pack;
		}

		/// <summary>
		/// A session is requested only when none exists or "VNyanObsanix" is neither its main nor
		/// an additional pack; the request is not awaited.
		/// </summary>
		public static void StartSession(string gamePackID)
		{
			if (gameSession == null ||
				(gameSession.gamePackID != "VNyanObsanix" &&
				(gameSession.additionalGamePackIDs == null || !gameSession.additionalGamePackIDs.Contains("VNyanObsanix"))))
				CrowdControlOpenAPIClient.startGameSession(gamePackID);
		}


		public static async Task<List<GameEntity>> GetGames()
		{
			return await CrowdControlOpenAPIClient.getGames();
		}

		public static async Task<List<GamePackEntity>> GetGamePacks(string gameID)
		{
			return await CrowdControlOpenAPIClient.getGamePacks(gameID);
		}
		/// <summary>
		/// Only a session whose main pack is "VNyanObsanix" is stopped; a Combined or External
		/// session is left running.
		/// </summary>
		public static void StopSession()
		{
			if (gameSession == null || gameSession.gamePackID != "VNyanObsanix")
				return;

			CrowdControlOpenAPIClient.stopGameSession(gameSession.gameSessionID);
		}

		/// <summary>
		/// A null result from the server raises nothing, so handlers keep the last menu they
		/// received.
		/// </summary>
		public static async Task GetCustomEffects(string gamePackID)
		{
			var result = await CrowdControlOpenAPIClient.getCustomEffects(gamePackID);
			if (result == null)
				return;
			MenuLoadedFromServer?.Invoke(result);
		}

		/// <summary>
		/// Each write method here refetches the menu after the server call, so MenuLoadedFromServer
		/// handlers receive the server's updated effect set.
		/// </summary>
		public static async Task DeleteCustomEffects(string gamePackID, List<string> effectIDs)
		{
			await CrowdControlOpenAPIClient.deleteCustomEffects(gamePackID, effectIDs);
			await GetCustomEffects(gamePackID);
		}

		public static async Task DeleteAllCustomEffects(string gamePackID)
		{
			await CrowdControlOpenAPIClient.deleteAllCustomEffects(gamePackID);
			await GetCustomEffects(gamePackID);
		}

		public static async Task WriteAllCustomEffects(string gamePackID, Dictionary<string, CustomEffectEntity> effectsToWrite)
		{
			await CrowdControlOpenAPIClient.setAllCustomEffects(gamePackID, effectsToWrite);
			await GetCustomEffects(gamePackID);
		}

		public static async Task WriteCustomEffect(string gamePackID, string effectID, CustomEffectEntity payload)
		{
			await CrowdControlOpenAPIClient.replaceCustomEffect(gamePackID, effectID, payload);
			await GetCustomEffects(gamePackID);
		}
	}
}
