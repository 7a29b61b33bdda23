/*
 * Analytics event sent as "SetlistAction", carrying the setlist action's enum name under the
 * Action key.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class SetlistActionEvent : ChartBuilderEvent
  {
    public SetlistActionEvent(AnalyticsSetlistAction action)
    {
      Action = action;
    }

    public override string ID => "SetlistAction";

    public AnalyticsSetlistAction Action { get; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "Action", Action.ToString() }
      };
    }
  }
}
