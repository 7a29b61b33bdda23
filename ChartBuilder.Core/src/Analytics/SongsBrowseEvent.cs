/*
 * Analytics event sent as "SongsBrowse" for song browsing and searches. It is never sent for the
 * setlist builder source.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class SongsBrowseEvent : ChartBuilderEvent
  {
    public SongsBrowseEvent(SongsBrowseSource source, string searchText)
    {
      Source = source;
      SearchText = searchText;
    }

    public override string ID => "SongsBrowse";

    public SongsBrowseSource Source { get; }
    public string SearchText { get; }

    public override Dictionary<string, string> Properties()
    {
      Dictionary<string, string> props = new Dictionary<string, string>()
      {
        { "Source", Source.ToString() }
      };

      // Non-empty search text is tagged with its source, so text "hymn" from a source named X is
      // sent as "[X] hymn".
      if(!string.IsNullOrEmpty(SearchText))
        props.Add("SearchText", $"[{Source.ToString()}] {SearchText}");

      return props;
    }

    public override void Track()
    {
      if (Source != SongsBrowseSource.SetlistBuilder)
        base.Track();
    }
  }
}
