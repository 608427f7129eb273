using System.Collections.Generic;

/// <summary>
/// Collects tagged client stat events (battle check results) for the stats channel.
/// The events are kept by tag and written to the log.
/// </summary>
public class FluentSender : MonoSingleton<FluentSender>
{
    public enum TAGS
    {
        CLIENT_STATS_BATTLE
    }

    private readonly Dictionary<TAGS, List<Dictionary<string, object>>> events = new Dictionary<TAGS, List<Dictionary<string, object>>>();

    public void AddEvents(TAGS tag, List<Dictionary<string, object>> newEvents)
    {
        List<Dictionary<string, object>> list;
        if (!events.TryGetValue(tag, out list))
        {
            list = new List<Dictionary<string, object>>();
            events[tag] = list;
        }
        list.AddRange(newEvents);
        fxLog.Debug(this, "FluentSender: " + newEvents.Count + " events queued with tag " + tag);
    }
}
