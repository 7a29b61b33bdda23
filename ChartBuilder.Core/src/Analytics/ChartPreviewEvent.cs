/*
 * Analytics event sent as "ChartPreview", built in one of two forms. One describes the chart by
 * content type, placeholder flag and language; the other names only where the preview was opened
 * from.
 */
using System;
using System.Collections.Generic;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Analytics
{
  public class ChartPreviewEvent : ChartBuilderEvent
  {
    #region Constructors

    public ChartPreviewEvent(string language, bool isPlaceholder, ChartContentType contentType)
    {
      this.Language = language;
      this.IsPlaceholder = isPlaceholder;
      this.ContentType = contentType;
    }

    public ChartPreviewEvent(ChartPreviewSource source)
    {
      this.Source = source;
    }

    #endregion
    #region Properties

    public string Language { get; }
    public bool IsPlaceholder { get; }
    public ChartContentType ContentType { get; }
    public ChartPreviewSource Source { get; }

    #endregion

    #region Overrides

    public override string ID => "ChartPreview";
    public override Dictionary<string, string> Properties()
    {
      Dictionary<string, string> props = new Dictionary<string, string>();

      // The choice rests on Source alone. When it is NotSet, ContentType and IsPlaceholder go out,
      // plus Language only if it is non-empty; any other Source sends only Source.
      if (Source == ChartPreviewSource.NotSet)
      {
        props.Add("ContentType", ContentType.ToString());
        props.Add("IsPlaceholder", IsPlaceholder.ToString());

        if (!String.IsNullOrEmpty(Language))
          props.Add("Language", Language);
      }
      else
        props.Add("Source", Source.ToString());

      return props;
    }

    #endregion
  }
}
