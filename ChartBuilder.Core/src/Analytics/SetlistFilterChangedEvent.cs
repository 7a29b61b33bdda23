/*
 * Analytics event sent as "SetlistFilterChanged" with the chosen filter option. FilterOption is
 * settable, and its value at send time is what goes out.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class SetlistFilterChangedEvent : ChartBuilderEvent
  {
    public SetlistFilterChangedEvent(SetlistFilterOption filterOption)
    {
      this.FilterOption = filterOption;
    }
    public override string ID { get { return "SetlistFilterChanged"; } }
    public SetlistFilterOption FilterOption { get; set; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "FilterOption", FilterOption.ToString() }
      };
    }
  }
}
