using CrowdControl;
using CrowdControl.OpenAPI;
using Xunit;

// Stored tokens, the auth-code flow, signing out and the user profile.
public class AuthTests : StandInTests
{
    public AuthTests(StandIn server) : base(server)
    {
    }

    private static readonly List<string> packs = new List<string> { "VNyanObsanix" };

    [Fact]
    public async Task StoredTokenIsCheckedHandedOnAndSubscribed()
    {
        var stored = await server.StoredToken();

        CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string>(), packs, stored);

        // The subscription log must come after the Authorized status, not just anywhere in the
        // record.
        await Events.WaitFor("log:Subscription succeeded!", await Events.WaitFor("auth:Authorized"));
        Assert.Equal(1, Events.Count("AuthSucceeded"));
        Assert.Equal(stored, CrowdControlApp.Token.ToString());
        Assert.True(CrowdControlApp.IsAuthorized && CrowdControlApp.IsConnected);
    }

    [Fact]
    public async Task TokenWithUnderTenMinutesLeftIsExtended()
    {
        var shortLived = new CrowdControlToken(await server.IssueToken());
        // The token from the code exchange has under 600 seconds left, which is the case that
        // should make Initialize extend it.
        Assert.True(shortLived.ExpiresIn < 600);

        CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string>(), packs, shortLived.ToString());

        await Events.WaitFor("log:Subscription succeeded!", await Events.WaitFor("auth:Authorized"));
        // A new jti with more than 600 seconds left shows that the short token was replaced rather
        // than kept.
        Assert.NotEqual(shortLived.jti, CrowdControlApp.Token.jti);
        Assert.True(CrowdControlApp.Token.ExpiresIn > 600);
    }

    [Fact]
    public async Task TokenTheServerNeverIssuedFails()
    {
        var issued = await server.IssueToken();
        var forged = issued.Substring(0, issued.LastIndexOf('.')) + ".forged";

        CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string>(), packs, forged);

        await Events.WaitFor("AuthFailed");
        Assert.Equal("auth:Unauthorized", Events.Last("auth:"));
        Assert.False(CrowdControlApp.IsAuthorized);
        Assert.Null(CrowdControlApp.Token);
    }

    [Fact]
    public async Task AuthCodeFlowAuthorizes()
    {
        CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string> { "profile:read" }, packs);
        CrowdControlApp.RequestAuthorization();
        await Events.WaitFor("url:");

        // Recorded lines are "url:" plus the URL, so Substring(4) drops the prefix; fetching the
        // URL approves the code.
        await server.Http.GetStringAsync(Events.Last("url:").Substring(4));

        await Events.WaitFor("log:Subscription succeeded!", await Events.WaitFor("AuthSucceeded"));
        Assert.True(CrowdControlApp.Token.ExpiresIn > 600);
        Assert.True(CrowdControlApp.Token.HasScope("profile:read"));
    }

    [Fact]
    public async Task DeniedAuthCodeFails()
    {
        CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string>(), packs);
        CrowdControlApp.RequestAuthorization();
        await Events.WaitFor("url:");

        await server.Http.GetStringAsync(Events.Last("url:").Substring(4) + "?deny=1");

        await Events.WaitFor("auth:Unauthorized", await Events.WaitFor("AuthFailed"));
        Assert.Equal(0, Events.Count("AuthSucceeded"));
    }

    [Fact]
    public async Task WrongSecretFailsTheCodeExchange()
    {
        // The code itself is approved, but the exchange uses a wrong secret, so the library must
        // end with no token.
        CrowdControlApp.Initialize(StandIn.AppID, "wrong-secret", new List<string>(), packs);
        CrowdControlApp.RequestAuthorization();
        await Events.WaitFor("url:");

        await server.Http.GetStringAsync(Events.Last("url:").Substring(4));

        await Events.WaitFor("auth:Unauthorized", await Events.WaitFor("AuthFailed"));
        Assert.Null(CrowdControlApp.Token);
    }

    [Fact]
    public async Task UnknownAppGetsNoUrl()
    {
        CrowdControlApp.Initialize("no-such-app", "x", new List<string>(), packs);
        CrowdControlApp.RequestAuthorization();

        // For an unknown app ID, the library logs a generation failure and never raises
        // AuthRequested.
        await Events.WaitFor("log:Auth Code generation failure!");
        Assert.Equal(0, Events.Count("url:"));
    }

    [Fact]
    public async Task ClearAuthorizationSignsOut()
    {
        await server.SignIn();

        CrowdControlApp.ClearAuthorization();

        Assert.Equal("auth:Unauthorized", Events.Last("auth:"));
        // After sign-out, the session line carries None with an empty ID.
        Assert.Equal("session:None:", Events.Last("session:"));
        Assert.False(CrowdControlApp.IsAuthorized);
        Assert.Null(await CrowdControlOpenAPIClient.GetActiveGameSession());
    }

    [Fact]
    public async Task UserProfileIsTheStandInUser()
    {
        await server.SignIn();

        var profile = await CrowdControlOpenAPIClient.GetUserProfile();

        Assert.Equal(("ccuid-standin-0001", "StandInStreamer", "twitch", "100001"), (profile.ccUID, profile.name, profile.type, profile.originID));
    }
}
