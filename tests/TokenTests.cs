/*
 * Builds tokens around a JSON payload and checks that CrowdControlToken reads claims, scopes,
 * packs and expiry, refuses expired or malformed text, and returns its input from ToString.
 */
using System.Text;
using CrowdControl;
using Xunit;

public class TokenTests
{
    /// <summary>
    /// Base64 with padding trimmed and + and / swapped for - and _ gives the URL-safe middle
    /// segment.
    /// </summary>
    private static string MakeToken(string payloadJson) =>
        "eyJhbGciOiJIUzI1NiJ9." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payloadJson)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";

    /// <summary>
    /// Unix seconds from now; a negative offset yields an exp already past.
    /// </summary>
    private static long InSeconds(long seconds) => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;

    [Fact]
    public void ReadsClaimsScopesPacksAndExpiry()
    {
        var text = MakeToken($"{{\"jti\":\"j-1\",\"ccUID\":\"cc-7\",\"name\":\"Streamer ~?>\",\"originID\":\"42\",\"profileType\":\"twitch\",\"app\":{{\"appID\":\"a\",\"scopes\":[\"profile:read\"],\"packs\":[\"VNyanObsanix\"]}},\"exp\":{InSeconds(3600)}}}");

        var token = new CrowdControlToken(text);

        Assert.Equal(("j-1", "cc-7", "Streamer ~?>", "42", "twitch"), (token.jti, token.ccUID, token.UserName, token.OriginID, token.ProfileType));
        Assert.True(token.HasScope("profile:read"));
        Assert.False(token.HasScope("session:control"));
        Assert.True(token.CanUsePack("VNyanObsanix"));
        Assert.False(token.CanUsePack("OtherPack"));
        // The range allows up to ten seconds between building exp and reading ExpiresIn.
        Assert.InRange(token.ExpiresIn, 3590, 3600);
        Assert.False(token.IsExpired);
        Assert.Equal(text, token.ToString());
        Assert.Equal(text, $"{token}");
    }

    [Fact]
    public void RefusesExpiredAndUnreadableTokens()
    {
        // Expired five seconds ago, no dots at all, and a non-Base64 middle segment each throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => new CrowdControlToken(MakeToken($"{{\"jti\":\"j\",\"app\":{{}},\"exp\":{InSeconds(-5)}}}")));
        Assert.Throws<ArgumentException>(() => new CrowdControlToken("not a token"));
        Assert.Throws<ArgumentException>(() => new CrowdControlToken("a.%%%.c"));
    }

    [Fact]
    public void TokenWithoutPackListMayUseEveryPack()
    {
        // A missing packs array and an empty one both allow every pack.
        var withoutList = new CrowdControlToken(MakeToken($"{{\"app\":{{\"scopes\":[]}},\"exp\":{InSeconds(60)}}}"));
        var withEmptyList = new CrowdControlToken(MakeToken($"{{\"app\":{{\"scopes\":[],\"packs\":[]}},\"exp\":{InSeconds(60)}}}"));

        Assert.True(withoutList.CanUsePack("AnyPack"));
        Assert.True(withEmptyList.CanUsePack("AnyPack"));
    }
}
