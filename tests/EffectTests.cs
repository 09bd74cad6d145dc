using System.Net;
using CrowdControl;
using CrowdControl.OpenAPI;
using CrowdControl.PubSub;
using CrowdControl.PubSub.Messages.Payloads;
using Xunit;

// Effect requests, their answers, refunds and menu reports.
public class EffectTests : StandInTests
{
    public EffectTests(StandIn server) : base(server)
    {
    }

    private string gameSessionID;

    private async Task StartOwnSession() => gameSessionID = await server.SignInWithOwnSession();

    private async Task<HttpStatusCode> Purchase(string effectID) =>
        (await server.Api(HttpMethod.Post, "effect-request", new { gameSessionID, effectID, quantity = 1 })).status;

    [Fact]
    public async Task PurchaseRaisesEffectRequested()
    {
        await StartOwnSession();

        Assert.Equal(HttpStatusCode.OK, await Purchase("trail_on"));

        await Events.WaitFor("EffectRequested");
        var request = (EffectRequestPayload)Events.Payloads["EffectRequested"];
        Assert.Equal("trail_on", request.effect.effectID);
        Assert.False(string.IsNullOrEmpty(request.requestID));
    }

    [Fact]
    public async Task EachAnswerRaisesItsEvent()
    {
        await StartOwnSession();
        await Purchase("trail_wide");
        await Events.WaitFor("EffectRequested");
        var requestID = ((EffectRequestPayload)Events.Payloads["EffectRequested"]).requestID;

        // Each answer is sent after a mark, so its event must be new; timedBegin alone gets 30000
        // as the third argument, and the others get null.
        foreach (var (status, raised) in new[] { ("success", "EffectSucceeded"), ("failTemporary", "EffectRetried"), ("timedBegin", "TimedEffectUpdated") })
        {
            var mark = Events.Mark();
            PubSubClient.SendEffectResponse(requestID, status, status == "timedBegin" ? 30000 : null);
            await Events.WaitFor(raised, mark);
        }
        // One of the answers above already raised EffectFailed with temporary set; failPermanent
        // then raises it again with temporary cleared.
        await Events.WaitFor("EffectFailed");
        Assert.True(((EffectFailurePayload)Events.Payloads["EffectFailed"]).temporary);
        var failed = Events.Mark();
        PubSubClient.SendEffectResponse(requestID, "failPermanent");
        await Events.WaitFor("EffectFailed", failed);
        Assert.False(((EffectFailurePayload)Events.Payloads["EffectFailed"]).temporary);

        // Every stored payload casts to EffectRequestPayload and carries the one request's ID.
        Assert.All(Events.Payloads.Values, p => Assert.Equal(requestID, ((EffectRequestPayload)p).requestID));
        Assert.Equal("trail_wide", ((EffectRequestPayload)Events.Payloads["TimedEffectUpdated"]).effect.effectID);
    }

    [Fact]
    public async Task RefundAndUnavailableEffects()
    {
        await StartOwnSession();
        await Purchase("trail_on");
        await Events.WaitFor("EffectRequested");

        Assert.True(await CrowdControlOpenAPIClient.refundEffectRequest(((EffectRequestPayload)Events.Payloads["EffectRequested"]).requestID));
        await Events.WaitFor("EffectRefunded");

        PubSubClient.SendEffectReport("menuUnavailable", new List<string> { "trail_on" });
        await Task.Delay(300);
        Assert.Equal(HttpStatusCode.Conflict, await Purchase("trail_on"));
        Assert.Equal(HttpStatusCode.OK, await Purchase("trail_wide"));
        PubSubClient.SendEffectReport("menuAvailable", new List<string> { "trail_on" });
        await Task.Delay(300);
        Assert.Equal(HttpStatusCode.OK, await Purchase("trail_on"));
    }
}
