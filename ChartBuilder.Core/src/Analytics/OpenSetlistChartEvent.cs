/*
 * Analytics event sent as "OpenSetlistChart". It uses the content form of the ChartPreviewEvent
 * constructor, and Properties appends HasCapo and IsDefaultKey to the dictionary the base builds.
 */
using ChartBuilder.Core.Enum;
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class OpenSetlistChartEvent : ChartPreviewEvent
  {

    #region Constructors

    public OpenSetlistChartEvent(bool hasCapo, bool isDefaultKey, string language, bool isPlaceholder, ChartContentType contentType) : base(language, isPlaceholder, contentType)
    {
      this.HasCapo = hasCapo;
      this.IsDefaultKey = isDefaultKey;
    }

    #endregion
    #region Overrides

    public override string ID => "OpenSetlistChart";
    public bool HasCapo { get; }
    public bool IsDefaultKey { get; set; }
    public override Dictionary<string, string> Properties()
    {
      // The base adds none of the two keys added below, so these Add calls meet no duplicate key.
      Dictionary<string, string> props = base.Properties();

      props.Add("HasCapo", HasCapo.ToString());
      props.Add("IsDefaultKey", IsDefaultKey.ToString());

      return props;
    }

    #endregion
  }
}
