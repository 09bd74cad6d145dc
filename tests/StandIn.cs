using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using CrowdControl;
using CrowdControl.OpenAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// Starts the Crowd Control stand-in on a free loopback port and points the library at it before its first use.
public sealed class StandIn : IDisposable
{
    public const string AppID = "vnyan-trail-app", Secret = "stand-in-secret";
    public readonly string Url;
    public readonly HttpClient Http = new HttpClient();
    private Process process;

    public StandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";
        Environment.SetEnvironmentVariable("CROWDCONTROL_OPENAPI_URL", Url);
        Environment.SetEnvironmentVariable("CROWDCONTROL_PUBSUB_URL", $"ws://127.0.0.1:{port}/");
        Http.BaseAddress = new Uri(Url);
        Start();
    }

    public void Start()
    {
        var dll = AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/CrowdControlServer/bin/") + "CrowdControlServer.dll";
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { RedirectStandardOutput = true, RedirectStandardError = true });
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        for (int i = 0; i < 200; i++)
        {
            try
            {
                Http.GetAsync("/games").Result.EnsureSuccessStatusCode();
                return;
            }
            catch (Exception)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("the stand-in did not start");
    }

    public void Stop()
    {
        process.Kill();
        process.WaitForExit();
    }

    public void Dispose() => Stop();

    /// <summary>Runs action while the stand-in is down, and starts it again after.</summary>
    public async Task WhileStopped(Func<Task> action)
    {
        Stop();
        try
        {
            await action();
        }
        finally
        {
            Start();
        }
    }

    /// <summary>A 5-minute token from the auth-code exchange, asked for on a socket of the test's own.</summary>
    public async Task<string> IssueToken()
    {
        using var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri(Url.Replace("http", "ws")), default);
        var data = JsonConvert.SerializeObject(new { appId = AppID, scopes = new[] { "profile:read" }, packs = new[] { "VNyanObsanix" }, qr = false });
        await socket.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { type = "generate-auth-code", data })), WebSocketMessageType.Text, true, default);
        var code = (string)(await Receive(socket))["payload"]["code"];
        await Http.GetStringAsync($"/activate/{code}");
        Assert.Equal("application-auth-code-redeemed", (string)(await Receive(socket))["type"]);
        return await CrowdControlOpenAPIClient.GetTokenForAuthCode(AppID, code, Secret);
    }

    private static async Task<JObject> Receive(WebSocket socket)
    {
        var buffer = new byte[65536];
        var result = await socket.ReceiveAsync(buffer, default);
        return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
    }

    /// <summary>A one-day token, as a host program stores it.</summary>
    public async Task<string> StoredToken() => await CrowdControlOpenAPIClient.ExtendToken(new CrowdControlToken(await IssueToken()).jti);

    /// <summary>Initializes the app with a stored one-day token and waits for the session check that follows the subscription.</summary>
    public async Task SignIn()
    {
        var token = await StoredToken();
        Events.Reset();
        CrowdControlApp.Initialize(AppID, Secret, new List<string>(), new List<string> { "VNyanObsanix" }, token);
        await Events.WaitFor("session:", await Events.WaitFor("log:Subscription succeeded!"));
    }

    /// <summary>Signs in, starts a session of the app's own pack through StartSession and returns its ID once it is Active.</summary>
    public async Task<string> SignInWithOwnSession()
    {
        await SignIn();
        var mark = Events.Mark();
        CrowdControlApp.StartSession("VNyanObsanix");
        await Events.WaitFor("session:Active:", mark);
        return await ActiveSessionID();
    }

    /// <summary>Calls an OpenAPI route with the app's token, as another program of the same user would.</summary>
    public async Task<(HttpStatusCode status, JObject body)> Api(HttpMethod method, string path, object body = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (CrowdControlApp.Token != null)
            request.Headers.TryAddWithoutValidation("Authorization", "cc-auth-token " + CrowdControlApp.Token.ToString());
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        var response = await Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : null);
    }

    public async Task<string> ActiveSessionID() =>
        (string)(await Api(HttpMethod.Get, $"game-session/active/{CrowdControlApp.Token.ccUID}")).body["session"]?["gameSessionID"];
}

[CollectionDefinition("stand-in")]
public class StandInCollection : ICollectionFixture<StandIn>
{
}

/// <summary>Tests that share the library's static state and the stand-in; they run one at a time.</summary>
[Collection("stand-in")]
public abstract class StandInTests : IDisposable
{
    protected readonly StandIn server;

    protected StandInTests(StandIn server)
    {
        this.server = server;
        Events.Reset();
    }

    public void Dispose()
    {
        var gameSessionID = CrowdControlApp.Token == null ? null : server.ActiveSessionID().Result;
        if (gameSessionID != null)
            server.Api(HttpMethod.Post, "game-session/stop", new { gameSessionID }).Wait();
        CrowdControlApp.Deinitialize();
    }
}
