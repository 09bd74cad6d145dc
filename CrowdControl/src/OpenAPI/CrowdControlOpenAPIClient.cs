/*
 * Wraps the remote effects service's HTTP JSON API in static async methods that exchange tokens,
 * manage game sessions, edit a pack's custom effects and list games and packs. Each SDK method
 * builds a path and a payload or query and calls RequestGetAsync, RequestPostAsync or
 * RequestPutAsync. Those funnel into RequestAsync, which assembles the URL and headers and hands
 * the message to DoRequest to send and deserialize. All methods share one static HttpClient and
 * one stored access token, and the session and menu methods return null, false or nothing without
 * sending anything until SetToken has supplied a token. Failures never leave RequestAsync: they
 * are logged through LogMessage and become a default result, so callers test for null.
 */
using CrowdControl.OpenAPI.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace CrowdControl.OpenAPI
{
    // =================
    // - SDK Variables -
    // =================

    public class CrowdControlOpenAPIClient
    {
        /// <summary>
        /// Created once in the static constructor and shared by every request, so the default
        /// headers set there apply to all calls.
        /// </summary>
        private static readonly HttpClient client;
        /// <summary>
        /// Read once when the class is first used, so changing the environment variable later has
        /// no effect. Paths are appended after a slash, so a value ending in a slash produces a
        /// double slash in every URL.
        /// </summary>
        private static readonly string baseUrl = Environment.GetEnvironmentVariable("CROWDCONTROL_OPENAPI_URL") ?? "https://openapi.crowdcontrol.live";
        /// <summary>
        /// Drops null-valued properties from outgoing payloads, so unset optional fields are not
        /// sent at all.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
        /// <summary>
        /// Read by every SDK method that needs a signed-in user; it stays null until SetToken is
        /// called, and SetToken(null) puts those methods back into their early-return state.
        /// </summary>
        private static CrowdControlToken accessToken;

        /// <summary>
        /// Receives every success and error line; with no subscriber, Log does nothing.
        /// </summary>
        public static event Action<object> LogMessage;

        static CrowdControlOpenAPIClient()
        {
            client = new HttpClient();
            // Every request asks for JSON and carries a fixed product user agent.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.UserAgent.Add(
                new ProductInfoHeaderValue("ObsanixVNyanAPIConnector", "1.0")
            );
        }

        public static void SetToken(CrowdControlToken token)
        {
            accessToken = token;
        }

        public static void Log(object message)
        {
            LogMessage?.Invoke(message);
        }

        // ==================
        // - Request Helper -
        // ==================

        public static async Task<T> RequestAsync<T>(HttpMethod httpMethod, string method, Dictionary<string, object> query = null, object payload = null, CrowdControlToken token = null)
        {
            // Any failure inside is caught below and turned into default(T), which is null for the
            // JObject and JArray types the SDK methods use. This covers building the URL, a
            // non-success status and a body that does not fit T.
            try
            {
                string url = baseUrl + "/" + method;
                if (query != null && query.Count > 0)
                {
                    // Pairs are URL-encoded and joined with '&' in dictionary order, and values go
                    // through ToString. For example, {gamePackID: "a b"} becomes
                    // "?gamePackID=a+b", because UrlEncode turns spaces into '+'.
                    string queryString = string.Join(
                        "&",
                        query.Select(item => {
                            string key = HttpUtility.UrlEncode(item.Key);
                            string value = HttpUtility.UrlEncode(item.Value.ToString());
                            return $"{key}={value}";
                        })
                    );
                    url += "?" + queryString;
                }

                using (var request = new HttpRequestMessage(httpMethod, url))
                {
                    // The token's string form is sent under the custom scheme "cc-auth-token".
                    // With no token, the request carries no Authorization header.
                    if (token != null) 
                        request.Headers.Authorization = new AuthenticationHeaderValue("cc-auth-token", token.ToString());

                    if (payload != null)
                    {
                        string jsonPayload = JsonConvert.SerializeObject(payload, jsonSettings);
                        request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                        // Replaces the Content-Type that StringContent already set, so the header
                        // is plain application/json without a charset parameter.
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    }

                    // The success line is logged only after DoRequest has received a success
                    // status and deserialized the body.
                    var responseData = await DoRequest<T>(request);

                    Log($"OpenAPI Request {method} Success");

                    return responseData;
                }
            }
            catch (Exception e)
            {
                // When the failure came from DoRequest, the message includes the status code,
                // reason phrase and raw response body.
                Log($"OpenAPI Request {method} Error: {e.Message}");
                return default;
            }
        }

        /// <summary>
        /// When called directly, it throws on a non-success status instead of returning default;
        /// only RequestAsync turns that into a null result.
        /// </summary>
        public static async Task<T> DoRequest<T>(HttpRequestMessage request)
        {
            var response = await client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                string responseData = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(responseData);
            }
            else
            {
                string responseData = await response.Content.ReadAsStringAsync();
                throw new Exception($"Crowd Control API Request failed with code {response.StatusCode} {response.ReasonPhrase}; {responseData}");
            }
        }

        /// <summary>
        /// These wrappers fix the HTTP method. GET carries only a query string, while POST and PUT
        /// carry only a JSON payload.
        /// </summary>
        public static async Task<T> RequestGetAsync<T>(string method, Dictionary<string, object> query = null, CrowdControlToken token = null)
        {
            return await RequestAsync<T>(HttpMethod.Get, method, query, null, token);
        }

        public static async Task<T> RequestPostAsync<T>(string method, object payload, CrowdControlToken token = null)
        {
            return await RequestAsync<T>(HttpMethod.Post, method, null, payload, token);
        }

        public static async Task<T> RequestPutAsync<T>(string method, object payload, CrowdControlToken token = null)
        {
            return await RequestAsync<T>(HttpMethod.Put, method, null, payload, token);
        }

        // =================
        // - SDK Functions -
        // =================

        public static async Task<string> GetTokenForAuthCode(string appID, string code, string secret)
        {
            // Exchanges an application's auth code and secret for a token string without sending
            // any Authorization header. It returns null if the request failed.
            var result = await RequestPostAsync<JObject>($"auth/application/token", new { appID, code, secret } );
            if (result == null)
                return null;
            return result["token"].ToString();
        }

        public static async Task<string> ExtendToken(string jti)
        {
            // Posts only the jti and returns the token property of the response, or null on
            // failure.
            var result = await RequestPostAsync<JObject>($"auth/token/extend", new { jti });
            if (result == null)
                return null;
            return result["token"].ToString();
        }

        public static async Task<UserEntity> GetUserProfile()
        {
            // Sends the stored token even when it is null, and maps the profile property of the
            // response.
            var result = await RequestGetAsync<JObject>($"user/profile", null, accessToken );
            if (result == null)
                return null;

            return result["profile"].ToObject<UserEntity>();
        }

        public static async Task<bool> ValidateToken(CrowdControlToken token)
        {
            Log("Validating current Crowd Control token");
            // Reuses the profile endpoint as a check, so any failure, including an unauthorized
            // status, gives false. The stored token is neither read nor changed.
            var result = await RequestGetAsync<JObject>($"user/profile", null, token );
            return result != null;
        }

        public static async Task<GameSessionEntity> GetActiveGameSession()
        {
            if (accessToken == null)
                return null;

            // The path is keyed by the stored token's ccUID.
            var result = await RequestGetAsync<JObject>($"game-session/active/{accessToken.ccUID}", null, accessToken );

            Log(result?.ToString());

            // A successful response without a session property is reported as null, the same as a
            // failed request.
            if (result == null || !result.ContainsKey("session"))
                return null;

            // Fields are copied by hand as strings. gameID is read from
            // session.gamePack.game.gameID.
            var sessionEntity = new GameSessionEntity()
            {
                gameSessionID = result["session"]["gameSessionID"].ToString(),
                createdAt = result["session"]["createdAt"].ToString(),
                menuName = result["session"]["menuName"].ToString(),
                gamePackID = result["session"]["gamePackID"].ToString(),
                gameID = result["session"]["gamePack"]["game"]["gameID"].ToString()
            };

            // additionalGamePackIDs is set only when the property is a JSON array; otherwise it
            // stays null rather than empty.
            if (result["session"]["additionalGamePackIDs"] != null)
            {
                var additionalPacks = result["session"]["additionalGamePackIDs"] as JArray;
                if (additionalPacks != null)
                    sessionEntity.additionalGamePackIDs = additionalPacks.ToObject<List<string>>();
            }

            return sessionEntity;
        }

        public static async Task<string> startGameSession(string gamePackID)
        {
            if (accessToken == null)
                return null;

            Log($"Trying to start Game Session for: {gamePackID}");

            var result = await RequestPostAsync<JObject>($"game-session/start", new { gamePackID }, accessToken );
            if (result == null)
                return null;
            return result["gameSessionID"].ToString();
        }

        public static async Task<string> stopGameSession(string gameSessionID)
        {
            if (accessToken == null)
                return null;

            Log($"Trying to stop Game Session: {gameSessionID}");

            var result = await RequestPostAsync<JObject>($"game-session/stop", new { gameSessionID }, accessToken );
            if (result == null)
                return null;
            return result["gameSessionID"].ToString();
        }

        public static async Task<Dictionary<string, CustomEffectEntity>> getCustomEffects(string gamePackID)
        {
            if (accessToken == null)
                return null;

            // gamePackID travels in the query string rather than the path.
            var result = await RequestGetAsync<JObject>($"menu/custom-effects", new Dictionary<string, object>()
            {
                ["gamePackID"] = gamePackID
            }, accessToken );

            if (result == null || result["customEffects"] == null)
                return null;

            // Mapping into CustomEffectEntity can fail on an unexpected shape, so that failure is
            // logged and returned as null.
            try
            {
                return result["customEffects"].ToObject<Dictionary<string, CustomEffectEntity>>();
            }
            catch (Exception e)
            {
                Log(e.Message);
                return null;
            }
        }

        public static async Task setAllCustomEffects(string gamePackID, Dictionary<string, CustomEffectEntity> effects)
        {
            if (accessToken == null)
                return;

            // Sends one replace-all operation holding the whole dictionary. The response is
            // discarded, so a failure shows only in the log.
            var result = await RequestPutAsync<JObject>($"menu/custom-effects", new { 
                gamePackID,
                operations = new[] {
                    new {
                        type = "replace-all",
                        effects
                    }
                }
            }, accessToken );
        }

        public static async Task replaceCustomEffect(string gamePackID, string effectID, CustomEffectEntity effect)
        {
            if (accessToken == null)
                return;

            // Sends a replace-partial operation with a one-entry dictionary keyed by effectID, so
            // only that effect is sent.
            var result = await RequestPutAsync<JObject>($"menu/custom-effects", new {
                gamePackID,
                operations = new[] {
                    new {
                        type = "replace-partial",
                        effects = new Dictionary<string, CustomEffectEntity>()
                        {
                            [effectID] = effect
                        }
                    }
                }
            }, accessToken );
        }

        public static async Task deleteCustomEffects(string gamePackID, List<string> effectsIDs)
        {
            if (accessToken == null)
                return;

            // Uses the same endpoint as deleteAllCustomEffects but also sends the list of effect
            // IDs.
            var result = await RequestPostAsync<JObject>($"menu/custom-effects/delete", new { gamePackID = gamePackID, effectsIDs = effectsIDs }, accessToken );
        }

        public static async Task deleteAllCustomEffects(string gamePackID)
        {
            if (accessToken == null)
                return;

            // Sends only gamePackID, with no effectsIDs property.
            var result = await RequestPostAsync<JObject>($"menu/custom-effects/delete", new { gamePackID }, accessToken );
        }

        public static async Task<bool> refundEffectRequest(string requestID)
        {
            if (accessToken == null)
                return false;

            // A failed request comes back as null.
            var result = await RequestPostAsync<JObject>($"game-session/effect-request/{requestID}/refund", new { }, accessToken );
            return result != null;
        }

        public static async Task<List<GameEntity>> getGames()
        {
            // Uses the stored token when one is set; otherwise the request goes out without
            // authorization.
            var result = await RequestGetAsync<JArray>($"games", null, accessToken );
            if (result == null)
                return null;
            
            return result.ToObject<List<GameEntity>>();
        }

        public static async Task<List<GamePackEntity>> getGamePacks(string gameID)
        {
            var result = await RequestGetAsync<JArray>($"games/{gameID}/packs", null, accessToken );
            if (result == null)
                return null;

            // Pack mapping is guarded like getCustomEffects: a failure is logged and returned as
            // null.
            try
            {
                return result.ToObject<List<GamePackEntity>>();
            }
            catch (Exception e)
            {
                Log(e.Message);
                return null;
            }
        }
    }
}
