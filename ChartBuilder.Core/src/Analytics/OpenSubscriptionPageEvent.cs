/*
 * Analytics event sent as "OpenSubscriptionPage" with a single Source property, the name of where
 * the subscription page was opened from.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class OpenSubscriptionPageEvent : ChartBuilderEvent
  {
    public OpenSubscriptionPageEvent(OpenSubscriptionPageEventSource source)
    {
      Source = source;
    }

    public override string ID => "OpenSubscriptionPage";

    public OpenSubscriptionPageEventSource Source { get; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "Source", Source.ToString() }
      };
    }
  }
}
