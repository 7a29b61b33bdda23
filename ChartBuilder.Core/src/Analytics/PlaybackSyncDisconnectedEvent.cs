/*
 * Analytics event sent as "PlaybackSyncDisconnected", with the disconnect reason string passed
 * through unchanged, including when it is null or empty.
 */
using TinyAccountManager.Abstraction;
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class PlaybackSyncDisconnectedEvent : ChartBuilderEvent
  {
    public PlaybackSyncDisconnectedEvent(string reason)
    {
      Reason = reason;
    }
    public override string ID { get; } = "PlaybackSyncDisconnected";
    public string Reason { get; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "Reason", Reason }
      };
    }
  }
}
