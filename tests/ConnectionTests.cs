/*
 * Forces connection changes through CrowdControlApp and PubSubClient and confirms recovery by
 * waiting for status and log lines in order after a mark.
 */
using System.Reflection;
using CrowdControl;
using CrowdControl.PubSub;
using Xunit;

// Connection status, reconnect after a close, ping and pong, failure when nothing listens.
public class ConnectionTests : StandInTests
{
    public ConnectionTests(StandIn server) : base(server)
    {
    }

    [Fact]
    public async Task ReconnectsAndSubscribesAgainAfterAClose()
    {
        await server.SignIn();
        var mark = Events.Mark();

        CrowdControlApp.TestDisconnectPubsub();

        // Disconnected must come after the mark, Connected after that, and then a new
        // subscription.
        var closed = await Events.WaitFor("connect:Disconnected", mark);
        await Events.WaitFor("log:Subscription succeeded!", await Events.WaitFor("connect:Connected", closed));
        Assert.True(CrowdControlApp.IsConnected);
    }

    [Fact]
    public async Task StartsAndReconnectsWithNoStatusHandlers()
    {
        // Reads the private static event fields by reflection so that the handlers Events added
        // can be put back in finally; leaving them null would stop later tests from recording
        // connect and session lines.
        var fields = new[] { "ConnectStatusChanged", "SessionStatusChanged" }.Select(name => typeof(CrowdControlApp).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
        var handlers = fields.Select(field => field.GetValue(null)).ToArray();
        try
        {
            foreach (var field in fields)
                field.SetValue(null, null);
            var stored = await server.StoredToken();

            CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string>(), new List<string>(), stored);
            // With the handlers removed no connect or session lines are recorded, so the waits use
            // AuthSucceeded and log lines only.
            var subscribed = await Events.WaitFor("log:Subscription succeeded!", await Events.WaitFor("AuthSucceeded"));
            CrowdControlApp.TestDisconnectPubsub();

            await Events.WaitFor("log:Subscription succeeded!", subscribed);
            Assert.True(CrowdControlApp.IsConnected);
        }
        finally
        {
            for (int i = 0; i < fields.Length; i++)
                fields[i].SetValue(null, handlers[i]);
        }
    }

    [Fact]
    public async Task ConnectCycleLeavesOneSubscribedSocket()
    {
        await server.SignIn();
        // Reset drops the sign-in lines, so the count below sees only this reconnect.
        Events.Reset();

        PubSubClient.reconnectSocket();

        await Events.WaitFor("log:Subscription succeeded!");
        // The pause gives a second subscription time to appear before the count is taken.
        await Task.Delay(500);
        Assert.Equal(1, Events.Count("log:Subscription succeeded!"));
        Assert.Equal("connect:Connected", Events.Last("connect:"));
    }

    [Fact]
    public async Task PingGetsItsPong()
    {
        await server.SignIn();

        PubSubClient.SendPing();

        await Events.WaitFor("log:Got ping response");
    }

    [Fact]
    public async Task UnreachableServerGivesDisconnected()
    {
        CrowdControlApp.Initialize(StandIn.AppID, StandIn.Secret, new List<string>(), new List<string>());
        await server.WhileStopped(async () =>
        {
            CrowdControlApp.RequestAuthorization();

            await Events.WaitFor("connect:Disconnected", await Events.WaitFor("log:PubSub Failure!"));
            Assert.False(CrowdControlApp.IsConnected);
        });
    }
}
