/*
 * Subscribes once, in the static constructor, to each CrowdControlApp event and turns it into a
 * prefixed line that tests count, find and wait for. Reset clears everything between tests. Mark
 * returns the current line count, and WaitFor searches from such an index, so a wait can require a
 * line to come after an earlier point.
 */
using System.Collections.Concurrent;
using CrowdControl;
using CrowdControl.OpenAPI.Entities;
using Xunit;

// Records every event of CrowdControlApp as a line, in the order it came, with the last payload of each kind.
public static class Events
{
    /// <summary>
    /// Every read and write of seen takes its lock; Payloads is a concurrent dictionary and is
    /// written outside that lock.
    /// </summary>
    private static readonly List<string> seen = new List<string>();
    public static readonly ConcurrentDictionary<string, object> Payloads = new ConcurrentDictionary<string, object>();
    /// <summary>
    /// Holds the menu from the last MenuLoadedFromServer, or null after Reset.
    /// </summary>
    public static Dictionary<string, CustomEffectEntity> Menu;

    static Events()
    {
        CrowdControlApp.LogMessage += message => Add($"log:{message}");
        CrowdControlApp.ConnectStatusChanged += status => Add($"connect:{status}");
        CrowdControlApp.AuthStatusChanged += status => Add($"auth:{status}");
        CrowdControlApp.SessionStatusChanged += (status, id) => Add($"session:{status}:{id}");
        CrowdControlApp.AuthRequested += url => Add($"url:{url}");
        CrowdControlApp.AuthSucceeded += () => Add("AuthSucceeded");
        CrowdControlApp.AuthFailed += () => Add("AuthFailed");
        CrowdControlApp.EffectRequested += p => Add("EffectRequested", p);
        CrowdControlApp.EffectRetried += p => Add("EffectRetried", p);
        CrowdControlApp.EffectRefunded += p => Add("EffectRefunded", p);
        CrowdControlApp.EffectSucceeded += p => Add("EffectSucceeded", p);
        CrowdControlApp.EffectFailed += p => Add("EffectFailed", p);
        CrowdControlApp.TimedEffectUpdated += p => Add("TimedEffectUpdated", p);
        CrowdControlApp.MenuLoadedFromServer += menu => { Menu = menu; Add("menu"); };
        CrowdControlApp.GameListLoadedFromServer += () => Add("gamelist");
        CrowdControlApp.GamePackLoadedFromServer += gamePackID => Add($"pack:{gamePackID}");
    }

    private static void Add(string line, object payload = null)
    {
        // Only payload events are kept, keyed by their line, so a later event of the same kind
        // overwrites the earlier payload.
        if (payload != null)
            Payloads[line] = payload;
        lock (seen)
            seen.Add(line);
    }

    public static void Reset()
    {
        lock (seen)
            seen.Clear();
        Payloads.Clear();
        Menu = null;
    }

    public static int Count(string prefix)
    {
        lock (seen)
            return seen.Count(line => line.StartsWith(prefix));
    }

    public static string Last(string prefix)
    {
        lock (seen)
            return seen.LastOrDefault(line => line.StartsWith(prefix));
    }

    /// <summary>Waits for a line that starts with prefix at or after index from; returns the index after it.</summary>
    public static async Task<int> WaitFor(string prefix, int from = 0)
    {
        // Polls 200 times, 50 ms apart, for about ten seconds, then fails with the whole record.
        for (int i = 0; i < 200; i++)
        {
            lock (seen)
            {
                // Math.Min keeps the start within the list; for example, a mark of 5 taken before
                // a Reset that left 2 lines starts the search at 2 instead of making FindIndex
                // throw.
                var index = seen.FindIndex(Math.Min(from, seen.Count), line => line.StartsWith(prefix));
                if (index >= 0)
                    return index + 1;
            }
            await Task.Delay(50);
        }
        lock (seen)
            Assert.Fail($"no '{prefix}' after {from} in:\n{string.Join("\n", seen)}");
        // Assert.Fail throws, so this return only satisfies the method's return type.
        return -1;
    }

    public static int Mark()
    {
        lock (seen)
            return seen.Count;
    }
}
