/*
 * Writes and deletes a pack's custom effects through CrowdControlApp and checks the menu the
 * library reports, as kept in Events.Menu. Each check reads the menu right after its awaited call,
 * so each call must have raised MenuLoadedFromServer before returning.
 */
using CrowdControl;
using CrowdControl.OpenAPI.Entities;
using Xunit;

// The custom effects menu; every change is read back through MenuLoadedFromServer.
public class MenuTests : StandInTests
{
    public MenuTests(StandIn server) : base(server)
    {
    }

    private static CustomEffectEntity Effect(string name) => new CustomEffectEntity { name = name, price = 10, category = new List<string> { "Trail" } };

    /// <summary>
    /// Sorted IDs joined by commas, for example "fade,glow", so the dictionary's order does not
    /// matter.
    /// </summary>
    private static string MenuIDs() => string.Join(",", Events.Menu.Keys.OrderBy(id => id));

    [Fact]
    public async Task WritesAndDeletesAreReadBack()
    {
        await server.SignIn();
        await CrowdControlApp.DeleteAllCustomEffects("VNyanObsanix");
        Assert.Empty(Events.Menu);

        await CrowdControlApp.WriteCustomEffect("VNyanObsanix", "glow", Effect("Glow"));
        Assert.Equal("Glow", Events.Menu["glow"].name);
        await CrowdControlApp.WriteCustomEffect("VNyanObsanix", "fade", Effect("Fade"));
        Assert.Equal("fade,glow", MenuIDs());
        // Writing all effects replaces the menu, so glow and fade are gone afterwards.
        await CrowdControlApp.WriteAllCustomEffects("VNyanObsanix", new Dictionary<string, CustomEffectEntity> { ["pulse"] = Effect("Pulse"), ["wave"] = Effect("Wave") });
        Assert.Equal("pulse,wave", MenuIDs());
        await CrowdControlApp.DeleteCustomEffects("VNyanObsanix", new List<string> { "wave" });
        Assert.Equal("pulse", MenuIDs());
        Assert.Equal(new List<string> { "Trail" }, Events.Menu["pulse"].category);
        await CrowdControlApp.DeleteAllCustomEffects("VNyanObsanix");
        Assert.Empty(Events.Menu);
    }

    [Fact]
    public async Task WriteToTheRunningSessionsMenuForcesAReload()
    {
        await server.SignInWithOwnSession();
        // The OtherPack write comes before the mark, so the single reload counted below follows
        // the write to the running session's pack.
        await CrowdControlApp.WriteCustomEffect("OtherPack", "glow", Effect("Glow"));
        var mark = Events.Mark();

        await CrowdControlApp.WriteCustomEffect("VNyanObsanix", "glow", Effect("Glow"));

        // After the forced reload is logged, the session must come back as Active.
        await Events.WaitFor("session:Active:", await Events.WaitFor("log:Game Session Forced to Reload!", mark));
        Assert.Equal(1, Events.Count("log:Game Session Forced to Reload!"));
    }
}
