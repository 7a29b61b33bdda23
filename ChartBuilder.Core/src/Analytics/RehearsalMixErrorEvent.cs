/*
 * Analytics event sent as "RehearsalMixError", with the given file string as its File property,
 * unchanged.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class RehearsalMixErrorEvent : ChartBuilderEvent
  {
    public RehearsalMixErrorEvent(string file)
    {
      File = file;
    }

    public override string ID { get; } = "RehearsalMixError";
    public string File { get; }
    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "File", File }
      };
    }
  }
}
