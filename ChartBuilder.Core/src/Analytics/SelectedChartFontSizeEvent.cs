/*
 * Analytics event sent as "SelectedChartFontSize" with one FontSize property. It holds the enum
 * member's name from ToString, or its number if the value has no named member.
 */
using ChartBuilder.Core.Enum;
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class SelectedChartFontSizeEvent : ChartBuilderEvent
  {
    #region Constructors

    public SelectedChartFontSizeEvent(ChartFontSize fontSize)
    {
      this.FontSize = fontSize;
    }

    #endregion
    #region Properties

    public ChartFontSize FontSize { get; }

    #endregion
    #region Overrides

    public override string ID => "SelectedChartFontSize";
    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "FontSize", FontSize.ToString() }
      };
    }

    #endregion
  }
}
