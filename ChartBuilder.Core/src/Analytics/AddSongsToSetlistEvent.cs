/*
 * Analytics event sent as "AddSongsToSetlist". It records where the add came from, whether the
 * song is a placeholder and whether the setlist builder was open, each as its ToString text. Both
 * flags stay settable, and Properties reads them at send time.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class AddSongsToSetlistEvent : ChartBuilderEvent
  {
    public AddSongsToSetlistEvent(AddSongToSetlistSource source, bool isPlaceholder, bool isSetlistBuilderOpen)
    {
      Source = source;
      IsPlaceholder = isPlaceholder;
      IsSetlistBuilderOpen = isSetlistBuilderOpen;
    }
    public override string ID => "AddSongsToSetlist";
    public AddSongToSetlistSource Source { get; }
    public bool IsPlaceholder { get; set; }
    public bool IsSetlistBuilderOpen { get; set; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "Source", Source.ToString() },
        { "IsPlaceholder", IsPlaceholder.ToString() },
        { "IsSetlistBuilderOpen", IsSetlistBuilderOpen.ToString() }
      };
    }
  }
}
