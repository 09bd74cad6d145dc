// The library as a host program uses it: dotnet run --project CrowdControl/example -- APP_ID SECRET [TOKEN]
// Without a token it asks the user to authorize; once authorized it starts a session of the app's pack and
// answers each effect request with success. Enter ends it.
using System;
using System.Collections.Generic;
using CrowdControl;
using CrowdControl.PubSub;

if (args.Length < 2)
{
    Console.WriteLine("usage: APP_ID SECRET [TOKEN]");
    return;
}

CrowdControlApp.LogMessage += message => Console.WriteLine($"log: {message}");
CrowdControlApp.ConnectStatusChanged += status => Console.WriteLine($"connection: {status}");
CrowdControlApp.AuthStatusChanged += status => Console.WriteLine($"auth: {status}");
CrowdControlApp.SessionStatusChanged += (status, gameSessionID) => Console.WriteLine($"session: {status} {gameSessionID}");
CrowdControlApp.AuthRequested += url => Console.WriteLine($"Open this url to authorize: {url}");
CrowdControlApp.AuthFailed += () => Console.WriteLine("Authorization failed");
CrowdControlApp.AuthSucceeded += () =>
{
    Console.WriteLine($"Authorized as {CrowdControlApp.Token.UserName}, token expires in {CrowdControlApp.Token.ExpiresIn} s: {CrowdControlApp.Token.ToString()}");
    CrowdControlApp.StartSession("VNyanObsanix");
};
CrowdControlApp.EffectRequested += payload =>
{
    Console.WriteLine($"Effect requested: {payload.effect.effectID} ({payload.requestID})");
    PubSubClient.SendEffectResponse(payload.requestID, "success");
};
CrowdControlApp.EffectSucceeded += payload => Console.WriteLine($"Effect succeeded: {payload.effect.effectID}");

var packs = new List<string> { "VNyanObsanix" };
var scopes = new List<string> { "profile:read", "session:control", "custom-effects:write" };
CrowdControlApp.Initialize(args[0], args[1], scopes, packs, args.Length > 2 ? args[2] : "");
if (args.Length < 3)
    CrowdControlApp.RequestAuthorization();

Console.ReadLine();
CrowdControlApp.Deinitialize();
