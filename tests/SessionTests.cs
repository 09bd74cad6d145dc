using CrowdControl;
using Xunit;

// Session status from the server's messages; starting and stopping the app's own session.
public class SessionTests : StandInTests
{
    public SessionTests(StandIn server) : base(server)
    {
    }

    private async Task<string> StartOnServer(string gamePackID, params string[] additionalGamePackIDs)
    {
        var mark = Events.Mark();
        var (_, body) = await server.Api(HttpMethod.Post, "game-session/start", new { gamePackID, additionalGamePackIDs });
        var gameSessionID = (string)body["gameSessionID"];
        await Events.WaitFor($"session:", await Events.WaitFor($"log:Game Session {gameSessionID} Started!", mark));
        return gameSessionID;
    }

    /// <summary>
    /// Polls up to 100 times, 50 ms apart, then asserts so that a timeout fails the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task SessionStatusFollowsTheServersMessages()
    {
        await server.SignIn();

        // With the app's pack added to another pack the status is Combined, with another pack
        // alone it is External, and with the app's pack as main pack it is Active.
        var combined = await StartOnServer("OtherPack", "VNyanObsanix");
        Assert.Equal($"session:Combined:{combined}", Events.Last("session:"));
        var external = await StartOnServer("OtherPack");
        Assert.Equal($"session:External:{external}", Events.Last("session:"));
        var active = await StartOnServer("VNyanObsanix");
        Assert.Equal($"session:Active:{active}", Events.Last("session:"));

        var mark = Events.Mark();
        await server.Api(HttpMethod.Post, "game-session/stop", new { gameSessionID = active });
        await Events.WaitFor("session:None:", mark);
    }

    [Fact]
    public async Task StartSessionStartsOnlyWhenTheAppsPackIsNotRunning()
    {
        await server.SignIn();
        var mark = Events.Mark();

        CrowdControlApp.StartSession("VNyanObsanix");

        await Events.WaitFor("session:Active:", mark);
        var first = await server.ActiveSessionID();
        CrowdControlApp.StartSession("VNyanObsanix");
        var combined = await StartOnServer("OtherPack", "VNyanObsanix");
        CrowdControlApp.StartSession("VNyanObsanix");
        await Task.Delay(500);
        // Only the first StartSession logs an attempt; the Active own session and the combined
        // session that includes the pack both suppress it.
        Assert.Equal(1, Events.Count($"log:Trying to start Game Session"));
        Assert.Equal(combined, await server.ActiveSessionID());
        // Starting on the server replaced the app's first session.
        Assert.NotEqual(first, combined);
    }

    [Fact]
    public async Task StopSessionStopsOnlyTheAppsOwnSession()
    {
        await server.SignIn();
        var external = await StartOnServer("OtherPack", "VNyanObsanix");
        // The server started this session, not the app, so StopSession must leave it running.
        CrowdControlApp.StopSession();
        await Task.Delay(300);
        Assert.Equal(external, await server.ActiveSessionID());

        await StartOnServer("VNyanObsanix");
        // Waits until the active pack is loaded, so the later check that it is cleared shows that
        // StopSession cleared it.
        await Until(() => CrowdControlApp.ActiveGamePack?.meta.name == "VNyan Trails");
        var mark = Events.Mark();
        CrowdControlApp.StopSession();

        await Events.WaitFor("session:None:", mark);
        Assert.Null(await server.ActiveSessionID());
        await Until(() => CrowdControlApp.ActiveGamePack == null);
    }
}
