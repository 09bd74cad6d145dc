using CrowdControl;
using Xunit;

// Games, packs and pack effects, with the cache.
public class CatalogTests : StandInTests
{
    public CatalogTests(StandIn server) : base(server)
    {
        // A constructor cannot await, so Wait blocks until the cache is cleared.
        CrowdControlApp.ClearInfoCache().Wait();
    }

    [Fact]
    public async Task GameInfoReadsBothNameForms()
    {
        Assert.Equal("VNyan", (await CrowdControlApp.GetGameInfo("VNyan")).name);
        Assert.Equal("Other Game", (await CrowdControlApp.GetGameInfo("OtherGame")).name);
        Assert.Null(await CrowdControlApp.GetGameInfo("NoSuchGame"));
    }

    [Fact]
    public async Task PackInfoIsFetchedOnceUntilTheCacheIsCleared()
    {
        // Three concurrent lookups must share one packs request and one game-list load.
        var packs = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => CrowdControlApp.GetGamePackInfo("VNyanObsanix")));
        Assert.All(packs, pack => Assert.Equal("VNyan Trails", pack.meta.name));
        Assert.Equal(1, Events.Count("log:OpenAPI Request games/VNyan/packs Success"));
        Assert.Equal(1, Events.Count("gamelist"));

        // The pack is cached now, so this lookup sends no request until ClearInfoCache below.
        await CrowdControlApp.GetGamePackInfo("VNyanObsanix");
        Assert.Equal(1, Events.Count("log:OpenAPI Request games/VNyan/packs Success"));
        await CrowdControlApp.ClearInfoCache();
        await CrowdControlApp.GetGamePackInfo("VNyanObsanix");
        Assert.Equal(2, Events.Count("log:OpenAPI Request games/VNyan/packs Success"));
        // One game-list request comes from before the clear and one from after it.
        Assert.Equal(2, Events.Count("log:OpenAPI Request games Success"));
    }

    [Fact]
    public async Task LookupsWorkAgainAfterAFailedLoad()
    {
        async Task FailThenLoad()
        {
            await server.WhileStopped(() => Assert.ThrowsAnyAsync<Exception>(() => CrowdControlApp.GetGamePackInfo("VNyanObsanix")));
            Assert.Equal("VNyan Trails", (await CrowdControlApp.GetGamePackInfo("VNyanObsanix").WaitAsync(TimeSpan.FromSeconds(10))).meta.name);
        }

        // First the game list fails, then, with the list loaded, the game's packs.
        await FailThenLoad();
        await CrowdControlApp.ClearInfoCache();
        // Loading the game list first makes the second round fail on the packs request rather than
        // on the list.
        await CrowdControlApp.GetGameInfo("VNyan");
        await FailThenLoad();
        await CrowdControlApp.ClearInfoCache().WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task PackEffectInfoFindsEffectsOfKnownPacks()
    {
        Assert.Equal("Trail On", (await CrowdControlApp.GetGamePackEffectInfo("VNyanObsanix", "trail_on")).name);
        Assert.Equal("Wide Trail", (await CrowdControlApp.GetGamePackEffectInfo("VNyanObsanix", "trail_wide")).name);
        Assert.Equal("Spin", (await CrowdControlApp.GetGamePackEffectInfo("OtherPackExtra", "spin")).name);
        // spin exists only in OtherPackExtra, so it is not found under VNyanObsanix.
        Assert.Null(await CrowdControlApp.GetGamePackEffectInfo("VNyanObsanix", "spin"));
        Assert.Null(await CrowdControlApp.GetGamePackEffectInfo("NoSuchPack", "trail_on"));
        Assert.Equal(1, Events.Count("pack:VNyanObsanix"));
        Assert.Equal(1, Events.Count("pack:OtherPackExtra"));
        // Each pack is loaded once despite repeated lookups; the third load is of a pack other
        // than these two.
        Assert.Equal(3, Events.Count("pack:"));
    }
}
